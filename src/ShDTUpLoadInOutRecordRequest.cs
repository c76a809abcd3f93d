/*
 * Wraps a sequence number, a fixed code, a CommRequest, a uid and a list of CommParkingRecord
 * items, serialized in Order 0 to 4.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace ObviTix
{
    //ShDTUpLoadInOutRecordRequest
    [DataContract]
    public class ShDTUpLoadInOutRecordRequest
    {
        int _seqno;
        /// <summary>
        /// This is a public field, not a property, but it is still serialized because it carries
        /// DataMember. Each new instance starts with "141", and a caller can overwrite it.
        /// </summary>
        [DataMember(Order = 1)]
        public string code = "141";
        CommRequest _commRequest;
        string _uid;
        List<CommParkingRecord> _commParkingRecord;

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

        [DataMember(Order = 4)]
        public List<CommParkingRecord> commParkingRecord
        {
            get { return _commParkingRecord; }
            set { _commParkingRecord = value; }
        }

    }
}
