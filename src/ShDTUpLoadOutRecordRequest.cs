/*
 * Defines an upload request and the log-entry type it carries. ShDTUpLoadOutRecordRequest
 * serializes seqno, a fixed code, a CommRequest, a uid and a list of OutRecordBusinessLogList
 * entries in Order 0 to 4. That matches the layout of ShDTUpLoadInOutRecordRequest, but the code
 * and item type differ. OutRecordBusinessLogList repeats the first fifteen members of
 * InRecordBusinessLogList at the same orders. It then adds parkingTimeLength, payMoney and
 * paymentType before the voucher members.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace ObviTix
{
    //ShDTUpLoadOutRecordRequest
    [DataContract]
    public class ShDTUpLoadOutRecordRequest
    {
        int _seqno;
        /// <summary>
        /// Each instance defaults to "132". Although it is declared as a field, it serializes at
        /// Order 1, between seqno and commRequest.
        /// </summary>
        [DataMember(Order = 1)]
        public string code = "132";
        CommRequest _commRequest;
        string _uid;
        List<OutRecordBusinessLogList> _businessLogList;

        [DataMember(Order = 0)]
        public int seqno
        {
            get { return _seqno; }
            set { _seqno = value; }
        }

        [DataMember(Order = 2)]
        public CommRequest commRequest
        {
            get { return _commRequest; }
            set { _commRequest = value; }
        }

        [DataMember(Order = 3)]
        public string uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        /// <summary>
        /// A null list serializes as a null element and an empty list as an empty element. The
        /// setter stores the reference it is given, so later changes to that list appear the next
        /// time the request is serialized.
        /// </summary>
        [DataMember(Order = 4)]
        public List<OutRecordBusinessLogList> businessLogList
        {
            get { return _businessLogList; }
            set { _businessLogList = value; }
        }
    }

    //BusinessLogList
    [DataContract]
    public class OutRecordBusinessLogList
    {
        /// <summary>
        /// As in the in-record entry, unset strings serialize as null and unset ints as 0, and no
        /// property validates or trims its value.
        /// </summary>
        string _batchCode;
        int _bizSn;
        string _parkingSpotId;
        string _platformId;
        string _berthId;
        string _addBerth;
        int _businessType;
        int _actType;
        string _actTime;
        string _carNumber;
        string _monthlyCertNumber;
        int _carType;
        int _totRemainNum;
        int _monthlyRemainNum;
        int _guestRemainNum;
        /// <summary>
        /// parkingTimeLength, payMoney and paymentType are plain ints whose units and ranges are
        /// not checked here. A stored 0 cannot be told apart from a value that was never set.
        /// </summary>
        int _parkingTimeLength;
        int _payMoney;
        int _paymentType;
        int _voucherType;
        string _voucherNo;

        [DataMember(Order = 0)]
        public string batchCode
        {
            get { return _batchCode; }
            set { _batchCode = value; }
        }
        [DataMember(Order = 1)]
        public int bizSn
        {
            get { return _bizSn; }
            set { _bizSn = value; }
        }
        [DataMember(Order = 2)]
        public string parkingSpotId
        {
            get { return _parkingSpotId; }
            set { _parkingSpotId = value; }
        }
        [DataMember(Order = 3)]
        public string platformId
        {
            get { return _platformId; }
            set { _platformId = value; }
        }
        [DataMember(Order = 4)]
        public string berthId
        {
            get { return _berthId; }
            set { _berthId = value; }
        }
        [DataMember(Order = 5)]
        public string addBerth
        {
            get { return _addBerth; }
            set { _addBerth = value; }
        }
        [DataMember(Order = 6)]
        public int businessType
        {
            get { return _businessType; }
            set { _businessType = value; }
        }
        [DataMember(Order = 7)]
        public int actType
        {
            get { return _actType; }
            set { _actType = value; }
        }
        [DataMember(Order = 8)]
        public string actTime
        {
            get { return _actTime; }
            set { _actTime = value; }
        }
        [DataMember(Order = 9)]
        public string carNumber
        {
            get { return _carNumber; }
            set { _carNumber = value; }
        }
        [DataMember(Order = 10)]
        public string monthlyCertNumber
        {
            get { return _monthlyCertNumber; }
            set { _monthlyCertNumber = value; }
        }
        [DataMember(Order = 11)]
        public int carType
        {
            get { return _carType; }
            set { _carType = value; }
        }
        [DataMember(Order = 12)]
        public int totRemainNum
        {
            get { return _totRemainNum; }
            set { _totRemainNum = value; }
        }
        [DataMember(Order = 13)]
        public int monthlyRemainNum
        {
            get { return _monthlyRemainNum; }
            set { _monthlyRemainNum = value; }
        }
        [DataMember(Order = 14)]
        public int guestRemainNum
        {
            get { return _guestRemainNum; }
            set { _guestRemainNum = value; }
        }
        [DataMember(Order = 15)]
        public int parkingTimeLength
        {
            get { return _parkingTimeLength; }
            set { _parkingTimeLength = value; }
        }
        [DataMember(Order = 16)]
        public int payMoney
        {
            get { return _payMoney; }
            set { _payMoney = value; }
        }
        [DataMember(Order = 17)]
        public int paymentType
        {
            get { return _paymentType; }
            set { _paymentType = value; }
        }
        /// <summary>
        /// Orders 18 and 19 keep the voucher members last, after the three members added at 15 to
        /// 17. A reader that expects the in-record layout would find different elements from Order
        /// 15 on.
        /// </summary>
        [DataMember(Order = 18)]
        public int voucherType
        {
            get { return _voucherType; }
            set { _voucherType = value; }
        }
        [DataMember(Order = 19)]
        public string voucherNo
        {
            get { return _voucherNo; }
            set { _voucherNo = value; }
        }
    }
}
