/*
 * Defines data contracts for three requests and the records they carry: a trade-data upload
 * holding a list of CommTradeRecord, an invoice upload holding one PrintLogList, and a platform
 * sign-in. Each request begins with seqno, a fixed code string and a CommRequest at Order 0 to 2,
 * so all three share the same leading layout before their own fields. The Order values on
 * DataMember set the sequence in which members are written. Nothing here builds, fills or sends
 * these objects.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ObviTix
{
    /// <summary>
    /// 上传交易数据请求
    /// </summary>
    [DataContract]
    public  class ShDTUpLoadTrafficCardChargeRequest
    {
        [DataMember(Order = 0)]
        public int seqno { get; set; }
        /// <summary>
        /// code is a public field, not a property, and its initializer gives every new instance the
        /// value "151" without the caller setting it; DataMember applies to fields as well. When
        /// DataContractSerializer reads an instance back, it skips constructors and field
        /// initializers, so code then holds whatever the incoming data supplies.
        /// </summary>
        [DataMember(Order = 1)]
        public string code = "151";
        [DataMember(Order = 2)]
        public CommRequest commRequest { get; set; }
        [DataMember(Order = 3)]
        public string uid { get; set; } 
        /// <summary>
        /// One upload can carry several trade records. The list is not created here, so it stays
        /// null until the caller assigns it.
        /// </summary>
        [DataMember(Order = 4)]
        public List<CommTradeRecord> commTradeRecord { get; set; }
    }

    /// <summary>
    /// 通用交易记录
    /// </summary>
    [DataContract]
    public  class CommTradeRecord
    {
        [DataMember(Order = 0)]
        public string parkingSpotId { get; set; }   
        [DataMember(Order = 1)]
        public string platformId { get; set; }   
        [DataMember(Order = 2)]
        public string berthId { get; set; }   
        /// <summary>
        /// Order 3 is not used in this class. Order values only rank members, so batchCode is still
        /// written directly after berthId.
        /// </summary>
        [DataMember(Order = 4)]
        public string batchCode { get; set; }   
        [DataMember(Order = 5)]
        public int bizSn { get; set; }   
        [DataMember(Order = 6)]
        public int tradeCode { get; set; }   
        [DataMember(Order = 7)]
        public int tradeType { get; set; }   
        [DataMember(Order = 8)]
        public int paymentType { get; set; }   
        /// <summary>
        /// The amounts from dueMoney through compensateMoney are integers, while card-side amounts
        /// further down, such as cardTradeMoney and cardBeforeTradeMoney, are strings. Moving a
        /// value between the two groups needs a conversion.
        /// </summary>
        [DataMember(Order = 9)]
        public int dueMoney { get; set; }   
        [DataMember(Order = 10)]
        public int payMoney { get; set; }   
        [DataMember(Order = 11)]
        public int payDiscountMoney { get; set; }   
        [DataMember(Order = 12)]
        public int compensateMoney { get; set; }   
        [DataMember(Order = 13)]
        public string tradeTime { get; set; }   
        [DataMember(Order = 14)]
        public int recordType { get; set; }   
        [DataMember(Order = 15)]
        public string cardCityCode { get; set; }   
        [DataMember(Order = 16)]
        public string cardBusinessCode { get; set; }   
        [DataMember(Order = 17)]
        public string cardPhysicsNumber { get; set; }   
        [DataMember(Order = 18)]
        public string cardSurfaceNumber { get; set; }   
        [DataMember(Order = 19)]
        public string cardTradeCount { get; set; }   
        [DataMember(Order = 20)]
        public string cardBeforeTradeMoney { get; set; }   
        [DataMember(Order = 21)]
        public string cardTradeMoney { get; set; }   
        [DataMember(Order = 22)]
        public string cardTradeDate { get; set; }   
        [DataMember(Order = 23)]
        public string cardTradeTime { get; set; }   
        [DataMember(Order = 24)]
        public string cardTac { get; set; }   
        [DataMember(Order = 25)]
        public string cardType { get; set; }   
        [DataMember(Order = 26)]
        public string cardStartDate { get; set; }   
        [DataMember(Order = 27)]
        public string cardRechangeDate { get; set; }   
        [DataMember(Order = 28)]
        public string cpuCardNo { get; set; }   
        [DataMember(Order = 29)]
        public string icType { get; set; }   
        [DataMember(Order = 30)]
        public string purType { get; set; }   
        [DataMember(Order = 31)]
        public string termId { get; set; }   
        [DataMember(Order = 32)]
        public string termSeq { get; set; }   
        [DataMember(Order = 33)]
        public string cchsTxn { get; set; }   
        [DataMember(Order = 34)]
        public string cardVer { get; set; }   
    }

    /// <summary>
    /// 上传停车费发票请求
    /// </summary>
    [DataContract]
    public  class ShDTUpLoadInvoiceRequest
    {
        [DataMember(Order = 0)]
        public int seqno { get; set; }
        /// <summary>
        /// Fixed request code "321", set by the field initializer in the same way as in the trade
        /// upload.
        /// </summary>
        [DataMember(Order = 1)]
        public string code = "321";
        [DataMember(Order = 2)]
        public CommRequest commRequest { get; set; }
        [DataMember(Order = 3)]
        public string uid { get; set; }
        /// <summary>
        /// Unlike the trade upload, this request carries a single print record rather than a list.
        /// It also stays null until the caller assigns it.
        /// </summary>
        [DataMember(Order = 4)]
        public PrintLogList printLogList { get; set; }
    }

    /// <summary>
    /// 停车费发票打印记录
    /// </summary>
    [DataContract]
    public  class PrintLogList
    {
        [DataMember(Order = 0)]
        public string batchCode { get; set; }   
        [DataMember(Order = 1)]
        public int bizSn { get; set; }   
        [DataMember(Order = 2)]
        public string printId { get; set; }   
        [DataMember(Order = 3)]
        public string carNumber { get; set; }   
        [DataMember(Order = 4)]
        public string actDate { get; set; }   
        [DataMember(Order = 5)]
        public string parkingWhile { get; set; }   
        [DataMember(Order = 6)]
        public string tradeMoney { get; set; }   
        [DataMember(Order = 7)]
        public string cardSurfaceNum { get; set; }   
        [DataMember(Order = 8)]
        public string cardOriginalMoney { get; set; }   
        [DataMember(Order = 9)]
        public string cardBalance { get; set; }   
        [DataMember(Order = 10)]
        public string psamPhyNum { get; set; }   
        [DataMember(Order = 11)]
        public string printDateTime { get; set; }   
        /// <summary>
        /// printCount is an integer, while tradeMoney, cardOriginalMoney and cardBalance above are
        /// strings.
        /// </summary>
        [DataMember(Order = 12)]
        public int printCount { get; set; }   
    }

    /// <summary>
    /// 平台签到更改时间请求
    /// </summary>
    [DataContract]
    public  class ShDTPlatformSignRequest
    {
        [DataMember(Order = 0)]
        public int seqno { get; set; }
        /// <summary>
        /// Fixed request code "012", set by the initializer like the other two requests. The
        /// platform's own fields start at Order 3 and follow the shared leading members.
        /// </summary>
        [DataMember(Order = 1)]
        public string code = "012";
        [DataMember(Order = 2)]
        public CommRequest commRequest { get; set; }
        [DataMember(Order = 3)]
        public string platformId { get; set; }   
        [DataMember(Order = 4)]
        public string batchCode { get; set; }   
        [DataMember(Order = 5)]
        public string platformName { get; set; }   
        [DataMember(Order = 6)]
        public string operationUnit { get; set; }   
        [DataMember(Order = 7)]
        public string contact { get; set; }   
        [DataMember(Order = 8)]
        public string phoneno { get; set; }   
        [DataMember(Order = 9)]
        public int parkNum { get; set; }   
    }
}
