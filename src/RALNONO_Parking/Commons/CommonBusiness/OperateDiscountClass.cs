/*
 * Builds and checks local discount codes and turns coupon data into relief models. GetTCQParam
 * yields the check part of a code, and GetTCQDiscountruleID slices the rule ID out after the park
 * prefix. Both relief builders end in BuildReliefModel, which chooses one relief kind from
 * discount_key. Unknown keys give null, so callers must check the result.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace RALNONO_Parking.Commons.CommonBusiness
{
    /// <summary>
    /// 优惠码处理公共方法。
    /// 本地新优惠码格式：停车场唯一标识(ConfigInfo.ParkUniqueID) + 优惠规则ID(6位数字) + 流水号 + 16位校验码，
    /// 校验码为前面部分（大写）的 MD5 十六进制小写串的第 9 至 24 位。
    /// </summary>
    public static class OperateDiscountClass
    {
        /// <summary>
        /// 优惠码校验码（16位小写）
        /// </summary>
        /// <param name="code">优惠码去掉校验码的部分</param>
        public static string GetTCQParam(string code)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(code));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                // "x2" turns the 16-byte hash into 32 lowercase hex characters, and Substring(8,
                // 16) keeps zero-based positions 8 to 23.
                return sb.ToString().Substring(8, 16);
            }
        }

        /// <summary>
        /// 取优惠码中的优惠规则ID（tc_discountrule.id），取不到为 0
        /// </summary>
        public static int GetTCQDiscountruleID(string code)
        {
            int id = 0;
            int start = (ConfigInfo.ParkUniqueID ?? "").Length;
            // A null park ID counts as length 0. With an 8-character park ID, the code needs at
            // least 14 characters and positions 8 to 13 are parsed; otherwise the result stays 0.
            if (code != null && code.Length >= start + 6)
                int.TryParse(code.Substring(start, 6), out id);
            return id;
        }

        /// <summary>
        /// 由行呗优惠券信息生成减免信息，优惠方式未知时为 null
        /// </summary>
        public static MallConsumerReliefModel BuildXBCalcReliefModel(int operatorID, int channelID, int discount_type, string discount_name, string discount_code, int discount_key, int discount_value,
            string mch_id, string mch_name, string card_id, string card_name)
        {
            // JMTypeID 0 marks a relief with no local relief type. The int value widens to decimal
            // so the later divisions keep fractions.
            MallConsumerReliefModel model = BuildReliefModel(0, discount_type, discount_name, discount_code, discount_key, discount_value, operatorID, channelID);
            if (model != null)
            {
                model.DiscountRoleName = mch_name;
                model.DiscountDataSource = "1";
            }
            return model;
        }

        /// <summary>
        /// 按优惠方式生成减免信息：全部免费；按时间（分钟，折成小时）；按折扣（值/100 为折数）；按金额（分，折成元）。
        /// 优惠方式未知时为 null
        /// </summary>
        internal static MallConsumerReliefModel BuildReliefModel(int JMTypeID, int JMKind, string JMTypeName, string JMNumber, int discount_key, decimal discount_value, int operatorID, int channelID)
        {
            // These fields are filled before the kind is known; on an unknown key this object is
            // dropped.
            MallConsumerReliefModel model = new MallConsumerReliefModel();
            model.JMTypeID = JMTypeID;
            model.JMKind = JMKind;
            model.JMTypeName = JMTypeName;
            model.JMNumber = JMNumber;
            model.JMOperatorID = operatorID;
            model.DeviceSysID = channelID;
            switch (discount_key)
            {
                case (int)MyEnumType.ActivityReliefType.全部免费:
                    model.isAllFree = true;
                    break;
                case (int)MyEnumType.ActivityReliefType.按时间优惠:
                    // Decimal division keeps fractions: 90 minutes becomes 1.5 hours.
                    model.JMTime = discount_value / 60;
                    break;
                case (int)MyEnumType.ActivityReliefType.按折扣优惠:
                    // A value of 85 gives a rate of 0.85.
                    model.JMDiscountRate = discount_value / 100;
                    break;
                case (int)MyEnumType.ActivityReliefType.按金额优惠:
                    // A value of 250 fen becomes 2.50 yuan.
                    model.JMMoneyLY = discount_value / 100;
                    break;
                default:
                    return null;
            }
            return model;
        }
    }
}
