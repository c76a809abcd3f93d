/*
 * Sends parking data to a remote web service without blocking the caller. Each upload runs on its
 * own background thread, which creates a SHDataWebServiceClient, logs the endpoint address, makes
 * one service call and then aborts the client. Entry/exit records go through an instance: the
 * constructor stores the values, and UpLoadInOutRecord hands the whole instance to UpLoadThread.
 * Login and card-charge uploads are static: the public method packs its arguments into an object[]
 * in a fixed order, and the matching thread method unpacks them by index. Exceptions from the
 * service call are logged and not rethrown, so no result reaches the caller.
 */
using System;

using System.Threading;

using Util;
using ObviTix.SHDataServiceReference;
namespace ObviTix
{
    public class ClientUpLoadSHData
    {
        public int InOutRecordId;//进出记录ID
        /// <summary>
        /// 用户类型：NormalTemporary普通人员,VIP重点人员,DisabledPeople残障人士,Authorization授权人员,ShortTerm,狂要放置1.临时类型,2.包月类型
        /// </summary>
        public string userType;//用户类型
        /// <summary>
        /// 进出标示：I进场，0出场
        /// </summary>
        public string IsInOut;//进出标示：I进场，0出场
        public string InOrOutTime;//进出时间
        public string stopSJ;//停车时间
        public string totalMoney;//总金额
        public string payMoney;//已付金额
        /// <summary>
        /// 付款方式:Alipay支付宝,passCard通行证,Cash现金,Card刷卡
        /// </summary>
        public string payType;//付款方式:Alipay支付宝,passCard通行证,Cash现金,Card刷卡

        /// <summary>
        /// Only the constructor sets this, so every constructed instance passes the check in
        /// UpLoadInOutRecord.
        /// </summary>
        private bool isInit = false;

        /// <summary>
        /// Stores the values unchanged; amounts and times stay strings, so nothing is parsed or
        /// checked here and the service receives exactly what the caller passed.
        /// </summary>
        public ClientUpLoadSHData(
            int InOutRecordId,
            string userType,
            string IsInOut,
            string InOrOutTime,
            string stopSJ,
            string totalMoney,
            string payMoney,
            string payType)
        {
            this.InOutRecordId = InOutRecordId;
            this.userType = userType;
            this.IsInOut = IsInOut;
            this.InOrOutTime = InOrOutTime;
            this.stopSJ = stopSJ;
            this.totalMoney = totalMoney;
            this.payMoney = payMoney;
            this.payType = payType;
            this.isInit = true;
        }

        /// <summary>
        /// 上传上海进出记录数据
        /// </summary>
        /// <returns></returns>
        public bool UpLoadInOutRecord()
        {
            //上传数据处理很耗费时间，阻塞程序，此处加入线程处理防止界面卡死
            if (isInit)
            {
                // ParameterizedThreadStart accepts a single object, so the instance itself is
                // passed and cast back in UpLoadThread. A background thread does not keep the
                // process alive, so an upload still running when the program exits is cut off.
                Thread UpLoadThreads = new Thread(new ParameterizedThreadStart(UpLoadThread));
                UpLoadThreads.IsBackground = true;
                UpLoadThreads.Start(this);
                // True only means the thread was started; whether the upload succeeded shows up
                // only in the log.
                return true;
            }
            else
            {
                return false;
            }
        }

        private void UpLoadThread(object o)
        {
            //此方法将访问上海市政上传接口资料
            SHDataWebServiceClient shc = new SHDataWebServiceClient();
            try
            {
                // The as-cast gives null for any other argument type, in which case nothing is
                // sent and nothing is logged.
                ClientUpLoadSHData cUp = o as ClientUpLoadSHData;
                if (cUp != null)
                {
                    // The address is logged before the call so the log names the endpoint tried
                    // even when the call throws.
                    LogFile.WriteLogMessage(String.Format("准备上传市政进出数据，地址：{0}", shc.Endpoint.Address));
                    shc.Process_InOutRecords(
                                                cUp.InOutRecordId,
                                                cUp.userType,
                                                cUp.IsInOut,
                                                cUp.InOrOutTime,
                                                cUp.stopSJ,
                                                cUp.totalMoney,
                                                cUp.payMoney,
                                                cUp.payType);
                }
            }
            catch (System.Exception e)
            {
                LogFile.WriteErrorLogMessage("线程处理上传上海数据（进出记录）异常！" + e.ToString());
            }
            finally
            {
                if (shc != null)
                {
                    // Abort tears the channel down at once whatever its state, so cleanup also
                    // works after the call has faulted; each thread uses its own client and never
                    // reuses it.
                    shc.Abort();
                    shc = null;
                }
            }
        }

        /// <summary>
        /// 上海市政签到数据
        /// </summary>
        public static void UpLoadLogin(int OperatorId, string batchCode)
        {
            // The array order is the contract with UpLoadLoginThread, which reads index 0 as the
            // operator id and index 1 as the batch code; for example (7, "B1") becomes [7, "B1"].
            object[] args = new object[2];
            args[0] = OperatorId;
            args[1] = batchCode;
            Thread UpLoadLoginThreads = new Thread(new ParameterizedThreadStart(UpLoadLoginThread));
            UpLoadLoginThreads.IsBackground = true;
            UpLoadLoginThreads.Start(args);
        }
        private static void UpLoadLoginThread(object o)
        {

            object[] args = o as object[];
            // If the argument is not an object[], args is null and this throws outside the try,
            // ending the thread without a log entry.
            int OperatorId = Convert.ToInt32(args[0]);
            // Convert.ToString turns a null batch code into an empty string before it is sent.
            string batchCode = Convert.ToString(args[1]);


            //此方法将访问上海市政上传接口资料
            SHDataWebServiceClient shc = new SHDataWebServiceClient();
            try
            {
                LogFile.WriteLogMessage(String.Format("准备上传市政签到数据，地址：{0}", shc.Endpoint.Address));
                shc.LoginDT(OperatorId, batchCode);
            }
            catch (System.Exception e)
            {
                LogFile.WriteErrorLogMessage("线程处理上传上海数据(签到)异常！" + e.ToString());
            }
            finally
            {
                if (shc != null)
                {
                    shc.Abort();
                    shc = null;
                }
            }
        }

        /// <summary>
        /// 上海市政交通卡数据
        /// </summary>
        public static void UpLoadTrafficCardChargeDT(int OperatorId, string batchCode, string bizSn, int tradeType, int recordType, int consumeType, int consumeCardRecordsId)
        {
            // Seven slots in parameter-list order; UpLoadTrafficCardChargeThread reads them back
            // by the same indices 0 to 6, so adding or reordering a parameter means changing both
            // methods together.
            object[] args = new object[7];
            args[0] = OperatorId;
            args[1] = batchCode;
            args[2] = bizSn;
            args[3] = tradeType;
            args[4] = recordType;
            args[5] = consumeType;
            args[6] = consumeCardRecordsId;
            Thread UpLoadTrafficCardChargeThreads = new Thread(new ParameterizedThreadStart(UpLoadTrafficCardChargeThread));
            UpLoadTrafficCardChargeThreads.IsBackground = true;
            UpLoadTrafficCardChargeThreads.Start(args);
        }
        private static void UpLoadTrafficCardChargeThread(object o)
        {
            object[] args = o as object[];
            // Each int was boxed into the array, so Convert.ToInt32 only unboxes it; this
            // unpacking runs before the try, so its exceptions go unlogged.
            int OperatorId = Convert.ToInt32(args[0]);
            string batchCode = Convert.ToString(args[1]);
            string bizSn = Convert.ToString(args[2]);
            int tradeType = Convert.ToInt32(args[3]);
            int recordType = Convert.ToInt32(args[4]);
            int consumeType = Convert.ToInt32(args[5]);
            int consumeCardRecordsId = Convert.ToInt32(args[6]);


            //此方法将访问上海市政上传接口资料
            SHDataWebServiceClient shc = new SHDataWebServiceClient();
            try
            {
                LogFile.WriteLogMessage(String.Format("准备上传市政交通卡数据，地址：{0}", shc.Endpoint.Address));
                shc.UpLoadTrafficCardChargeDT(OperatorId, batchCode, bizSn, tradeType, recordType, consumeType, consumeCardRecordsId);
            }
            catch (System.Exception e)
            {
                LogFile.WriteErrorLogMessage("线程处理市政交通卡数据异常！" + e.ToString());
            }
            finally
            {
                if (shc != null)
                {
                    shc.Abort();
                    shc = null;
                }
            }
        }
    }
}
