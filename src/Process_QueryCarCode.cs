/*
 * Answers plate and barcode queries from pay stations by looking up vehicle entry records,
 * computing the fee with ParkingChargeClass and encoding the result as hex text; every public
 * method catches its own exceptions and returns an empty string or nothing on failure.
 * Get_CarCodeInfo does a partial plate match and, for request type 1, exports a resized photo per
 * match into a PlateNo directory. Query_CarCodeChargeInfo deletes that photo once the plate's fee
 * has been queried. Both query methods build their replies through Get_ChargeInfo, and all times
 * are encoded by Get_DateTimeFormart.
 */
using RALNONO_Parking.BLL;
using RALNONO_Parking.Commons;
using RALNONO_Parking.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PakingVideo_ParkingCharge;
using Util;

namespace ObviTix
{
   public class Process_QueryCarCode
    {
       /// <summary>
       /// CarCode arrives as hex text; in the decoded plate every '#' becomes '_', which SQL LIKE
       /// treats as any single character, so each '#' matches any one stored character.
       /// </summary>
       public static string Get_CarCodeInfo(string CarCode,int RequestType)
       {
           string value = string.Empty;
           try
           {
               bool IsAllChar = false;
               string PlateNo = System.Text.Encoding.Default.GetString(StringToByte.strToToHexByte(CarCode));
               CarCode = PlateNo.Trim(new char[]{ '\0' }).Replace("#", "_");
               // Five or more wildcards switch on a filter that keeps only stored plates whose
               // five characters after the prefix are all non-digits.
               if (CarCode.Split(new char[] {'_'}).Length >= 6) //8个字节
               {
                   IsAllChar = true;
               }
               RALNONO_Parking.BLL.tc_usercrdtm_in bll_usercrdtm = new RALNONO_Parking.BLL.tc_usercrdtm_in();
               // Single quotes are doubled before the text is placed inside the quoted LIKE
               // patterns.
               string SafeCarCode = CarCode.Replace("'", "''");
               // The patterns require exactly one or two extra leading characters before the
               // entered text, e.g. an entered 5-character text matches stored plates of length 6
               // or 7 that end with it.
               string WhereStr = " Carcode like '_" + SafeCarCode + "' or  Carcode like '__" + SafeCarCode + "'";
               System.Data.DataSet ds = bll_usercrdtm.GetList(WhereStr);
               if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
               {
                   LogFile.WriteLogMessage("准备开始匹配车牌....");
                   for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                   {
                       // Each kept match appends 34 characters: the entry time as fourteen hex
                       // characters and the stored plate converted by Get_StrTo16No, right-padded
                       // with zeros to at least twenty.
                       string InTime = Get_DateTimeFormart(DateTime.Parse(ds.Tables[0].Rows[i]["Crdtm"].ToString()));
                       string GetCarCode = ds.Tables[0].Rows[i]["CarCode"].ToString();
                       string ImagePath = ds.Tables[0].Rows[i]["ImagePath"].ToString();
                       string Serial = StringToByte.Get_StrTo16No(GetCarCode).PadRight(20, '0');
                       if (IsAllChar)
                       {
                           if (Check_AllCharCarCode(GetCarCode))
                               value = value + InTime + Serial;
                       }
                       else
                       {
                           value = value + InTime + Serial;
                       }
                       // Photos are exported for every matched row when RequestType is 1,
                       // including rows the all-character filter leaves out of the reply.
                       if (RequestType == 1)
                       {
                           UpLoadImageToFtp(GetCarCode, ImagePath);
                       }
                   }
                   LogFile.WriteLogMessage("匹配车牌结束....");
               }
               else
               {
                   LogFile.WriteLogMessage("没有匹配到车辆信息,"+WhereStr); 
               }
           }
           catch (System.Exception ex)
           {
               LogFile.WriteErrorLogMessage("获取车牌号出错，" + ex.ToString());
           }
           // Empty when nothing matches or on any error.
           return value;
       }
       /// <summary>
       /// 判断是否是全字符的车牌
       /// </summary>
       /// <param name="CarCode"></param>
       /// <returns></returns>
       private static bool Check_AllCharCarCode(string CarCode)
       {
           bool IsAllChar = false;
           try
           {
               int CharNum = 0;
               string CarInfo = string.Empty;
               // Seven-character plates drop two leading characters and six-character plates drop
               // one; any other length leaves CarInfo empty, the first IsNumber call throws, and
               // the result is false after logging.
               if (CarCode.Length == 7)
               {
                   CarInfo = CarCode.Substring(2, CarCode.Length - 2);
               }
               else if (CarCode.Length == 6)
               {
                   CarInfo = CarCode.Substring(1, CarCode.Length - 1);
               }
               // Counts leading non-digits and stops at the first digit, so true needs all five to
               // be non-digits; e.g. a remainder of "12345" stops at once with a count of 0.
               for (int i = 0; i < 5; i++)
               {
                   if (!Char.IsNumber(CarInfo, i))
                       CharNum++;
                   else
                       break;
               }
               if (CharNum == 5)
               {
                   IsAllChar = true;
               }
           }
           catch (System.Exception ex)
           {
               LogFile.WriteErrorLogMessage("匹配全字母车牌失败，" + ex.ToString());
           }
           return IsAllChar;
       }
       /// <summary>
       /// 上传车牌图片到ftp服务器上
       /// </summary>
       /// <param name="CarCode"></param>
       /// <param name="ImagePath"></param>
       public static void UpLoadImageToFtp(string CarCode,string ImagePath)
       {
           try
           {
               // PhotoPath is a prefix joined directly to the stored relative path; nothing is
               // written when that file does not exist.
               string PhotoPath = TerminalInformation.PhotoPath + ImagePath;
               if (File.Exists(PhotoPath))
               {
                   string CarCodePath = string.Empty;
                   //为了查询车牌查找图片方便，统一放到服务目录下面的PlateCode目录下面
                   try
                   {
                       // A missing FtpDirectoryPath setting makes ToString throw on null, and the
                       // catch falls back to a fixed directory.
                       CarCodePath = ConfigurationManager.AppSettings["FtpDirectoryPath"].ToString();
                   }
                   catch
                   {
                       CarCodePath = @"D:\FtpInfos";
                   }
                   string CarCodeDirection = CarCodePath + @"\PlateNo";
                   if (!Directory.Exists(CarCodeDirection))
                   {
                       Directory.CreateDirectory(CarCodeDirection);
                   }
                   // The file is named after the stored plate, the same name
                   // Query_CarCodeChargeInfo deletes.
                   string CarCodeUrl = CarCodeDirection + "\\" + CarCode + ".jpg";
                   Image image = Image.FromFile(PhotoPath);
                   // The photo is scaled by ImageInfo.SizeImageWithOldPercent with 400 and 300 and
                   // then saved as JPEG.
                   Bitmap bitmap = ImageInfo.SizeImageWithOldPercent(image, 400, 300);
                   bitmap.Save(CarCodeUrl, ImageFormat.Jpeg);
                   bitmap.Dispose();
                   image.Dispose();
               }
               else
               {
                   LogFile.WriteLogMessage("没有找到车牌号：" + CarCode + "图片文件,可能软件没有上传到服务器,车牌图片路径：" + ImagePath);
               }
           }
           catch (System.Exception ex)
           {
               LogFile.WriteErrorLogMessage("上传车牌图片到ftp服务出错，" + ex.ToString());
           }
       }
       /// <summary>
       /// 根据柜机扫描条码查询收费信息
       /// </summary>
       /// <param name="data"></param>
       /// <returns></returns>
       public static string Query_BarcodeChargeInfo(string data, string ChargeMachineOrMobile)
       {
           string value = string.Empty;
           try
           {
               // The first two characters are a request type and the next sixteen the serial,
               // uppercased before the serial lookup; data shorter than 18 characters throws and
               // yields an empty reply.
               string RequestType = data.Substring(0, 2);
               string Serial = data.Substring(2, 16).ToUpper();
               value = Get_ChargeInfo("1", Serial, ChargeMachineOrMobile);
           }
           catch (System.Exception ex)
           {
               LogFile.WriteErrorLogMessage("条码查询收费失败，" + ex.ToString());
           }
           return value;
       }
       /// <summary>
       /// 根据自助柜机输入的车牌号查询收费信息
       /// </summary>
       /// <param name="data"></param>
       /// <returns></returns>
       public static string Query_CarCodeChargeInfo(string data,string ChargeMachineOrMobile)
       {
           string value = string.Empty;
           try
           {
               // Characters 2 to 21 hold the ten plate bytes; as in Get_CarCodeInfo, '#' is
               // replaced with '_' before the plate lookup.
               string PlateNo = System.Text.Encoding.Default.GetString(StringToByte.strToToHexByte(data.Substring(2, 20)));
               string CarCode = PlateNo.Trim(new char[] {'\0'}).Replace("#","_");
               value = Get_ChargeInfo("2", CarCode, ChargeMachineOrMobile);
               // The exported photo for this plate is deleted after the fee query, in its own try
               // so a failed delete keeps the reply already computed.
               try
               {
                   string CarCodePath = string.Empty;
                   //为了查询车牌查找图片方便，统一放到服务目录下面的PlateCode目录下面
                   try
                   {
                       CarCodePath = ConfigurationManager.AppSettings["FtpDirectoryPath"].ToString();
                   }
                   catch
                   {
                       CarCodePath = @"D:\FtpInfos";
                   }
                   string CarCodeImage = CarCodePath + @"\PlateNo\" + CarCode + ".jpg";
                   if (File.Exists(CarCodeImage))
                   {
                       File.Delete(CarCodeImage);
                   }
               }
               catch (System.Exception ex)
               {
                   LogFile.WriteErrorLogMessage("查询收费金额时，根据车牌号删除上传文件失败，"+ex.ToString());
               }
           }
           catch (System.Exception ex)
           {
               LogFile.WriteErrorLogMessage("车牌查询收费金额失败，" + ex.ToString());
           }
           return value;
       }
       /// <summary>
       /// 获取处理的收费信息
       /// </summary>
       /// <param name="strType"></param>
       /// <param name="SerialOrCarCode"></param>
       /// <returns></returns>
       public static string Get_ChargeInfo(string strType, string SerialOrCarCode,string ChargeMachineOrMobile)
       {
           string value = string.Empty;
           try
           {
               string StartTime = string.Empty;
               RALNONO_Parking.BLL.tc_usercrdtm_in bll_usercrdtminn = new RALNONO_Parking.BLL.tc_usercrdtm_in();
               RALNONO_Parking.Model.tc_usercrdtm_in model = null;
               RALNONO_Parking.BLL.tc_chargerule bll_chargerule = new RALNONO_Parking.BLL.tc_chargerule();
               // strType "1" looks the record up by serial and any other value by plate; no record
               // gives an empty reply.
               if (strType.Equals("1"))
               {
                   model = bll_usercrdtminn.GetModelBySerial(SerialOrCarCode);
               }
               else
               {
                   model = bll_usercrdtminn.GetModelByCarCode(SerialOrCarCode);
               }
               if (model != null)
               {
                   int RuleID = model.ChargeRuleID;
                   ParkingChargeClass ChargeClass = new ParkingChargeClass();
                   decimal NeedPayMoney = 0;
                   decimal HavePayMoney = 0;
                   decimal ReductionMoney = 0;
                   decimal NewMoney = 0;
                   int IsRuleID = -1;
                   string State = string.Empty;
                   List<DateTime> Holiday = null;
                   decimal DateSpacingOne = 0;
                   decimal DateSpacingMoneyOne = 0;
                   decimal DateSpacingMoneyMin = 0;
                   //计算费用
                   decimal FactMoney = ChargeClass.GetReceivableAmount(model, DateTime.Now, ref NeedPayMoney, ref HavePayMoney,
                                                                       ref ReductionMoney, ref NewMoney, ref IsRuleID, ref State,
                                                                       ref Holiday, ref DateSpacingOne, ref DateSpacingMoneyOne,
                                                                       ref DateSpacingMoneyMin, 0);
                   if (FactMoney < 0)
                       FactMoney = 0;
                   // For "1" the reply carries only the outstanding amount, e.g. 20 due with 5
                   // paid reports 15 due and 0 paid; other callers receive both figures as
                   // calculated.
                   if (ChargeMachineOrMobile == "1")
                   {
                       NeedPayMoney = NeedPayMoney - HavePayMoney;
                       HavePayMoney = 0;
                   }
                   // Only the amount due is clamped at zero.
                   if (NeedPayMoney < 0)
                       NeedPayMoney = 0;
                   // Amounts are converted to hundredths and written as lowercase hex of at least
                   // four digits: 12.5 becomes 1250, then "04e2"; 655.36 or more gives five
                   // digits.
                   string NeedMoney = ((int)(NeedPayMoney * 100)).ToString("x").PadLeft(4, '0');
                   string HadMoney = ((int)(HavePayMoney * 100)).ToString("x").PadLeft(4, '0');
                   // The reply is 38 characters: entry time and current time as fourteen hex
                   // characters each, the rule ID as two, then amount due and amount paid as four
                   // each.
                   value = Get_DateTimeFormart(model.Crdtm) + Get_DateTimeFormart(DateTime.Now) + RuleID.ToString("x").PadLeft(2, '0') + NeedMoney + HadMoney;
               }
               
           }
           catch (System.Exception ex)
           {
               LogFile.WriteErrorLogMessage("获取返回手持机收费信息失败，" + ex.ToString());
           }
           return value;
       }
       /// <summary>
       /// 转换时间格式
       /// </summary>
       /// <param name="dt"></param>
       /// <returns></returns>
       public static string Get_DateTimeFormart(DateTime dt)
       {
           string value = string.Empty;
           // Year takes four hex digits and every other part two, giving fourteen characters; e.g.
           // a Year of 2000 is "07d0" and minute 59 is "3b".
           string year = dt.Year.ToString("x").PadLeft(4, '0');
           string month = dt.Month.ToString("x").PadLeft(2, '0');
           string day = dt.Day.ToString("x").PadLeft(2, '0');
           string hour = dt.Hour.ToString("x").PadLeft(2, '0');
           string minute = dt.Minute.ToString("x").PadLeft(2, '0');
           string second = dt.Second.ToString("x").PadLeft(2, '0');
           value = year + month + day + hour + minute + second;
           return value;
       }
    }
}
