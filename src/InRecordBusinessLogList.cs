/*
 * Holds one log entry of an in record as a data contract. It has seventeen public properties, each
 * backed by a private field with no checks, and DataContractSerializer writes them in ascending
 * DataMember Order from 0 to 16.
 */
using System.Runtime.Serialization;

namespace ObviTix
{
    //BusinessLogList
    [DataContract]
    public class InRecordBusinessLogList
    {
        /// <summary>
        /// Unset string fields stay null and unset int fields stay 0. DataContractSerializer still
        /// writes them, as null elements and as 0, because no member here sets EmitDefaultValue to
        /// false.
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
        int _voucherType;
        string _voucherNo;


        /// <summary>
        /// Order fixes the position of each element in the serialized output. Inserting a member or
        /// renumbering one shifts every element after it, so a reader bound to this sequence would
        /// no longer find them where it expects.
        /// </summary>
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
        /// <summary>
        /// This is kept as a string, so the serializer passes the text through unchanged and no
        /// date format is checked or applied here.
        /// </summary>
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
        /// <summary>
        /// This sits at Order 15 here. The out-record entry puts three extra members at 15 to 17
        /// and moves voucherType and voucherNo to 18 and 19, so the two entry types do not share a
        /// layout past Order 14.
        /// </summary>
        [DataMember(Order = 15)]
        public int voucherType
        {
            get { return _voucherType; }
            set { _voucherType = value; }
        }
        [DataMember(Order = 16)]
        public string voucherNo
        {
            get { return _voucherNo; }
            set { _voucherNo = value; }
        }

    }
}
