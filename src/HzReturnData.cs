/*
 * Data contracts for exchanging parking data with an external service. UpLoadHzData carries a
 * park's code, name and a list of Items records, each holding gate, arrival and departure times,
 * plate, card and berth details as plain strings. HzReturnData holds the reply's status and
 * message.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ObviTix
{
    /// <summary>
    /// Explicit Order values make DataContractSerializer emit these three members in declaration
    /// order.
    /// </summary>
    [DataContract]
    public class UpLoadHzData
    {
        private string _park_code;
        [DataMember(Order = 1)]//order从1开始安排，不能调换顺序或跳过某项
        public string park_code
        {
            get { return _park_code; }
            set { _park_code = value; }
        }
        private string _park_name;
        [DataMember(Order = 2)]
        public string park_name
        {
            get { return _park_name; }
            set { _park_name = value; }
        }
        /// <summary>
        /// Null is allowed; the serializer writes whatever list is assigned.
        /// </summary>
        private List<Items> _parkinginfo;
        [DataMember(Order = 3)]
        public List<Items> parkinginfo
        {
            get { return _parkinginfo; }
            set { _parkinginfo = value; }
        }
    }

    /// <summary>
    /// These members have no Order, so DataContractSerializer emits them alphabetically rather than
    /// in declaration order.
    /// </summary>
    [DataContract]
    public class Items
    {
        private string _gate_name;
        [DataMember]
        public string gate_name
        {
            get { return _gate_name; }
            set { _gate_name= value; }
        }
        private string _arrival_time;
        [DataMember]
        public string arrival_time
        {
            get { return _arrival_time; }
            set { _arrival_time = value; }
        }
        private string _departure_time;
        [DataMember]
        public string departure_time
        {
            get { return _departure_time; }
            set { _departure_time = value; }
        }
        private string _plate_num;
        [DataMember]
        public string plate_num
        {
            get { return _plate_num; }
            set { _plate_num = value; }
        }
        private string _car_type;
        [DataMember]
        public string car_type
        {
            get { return _car_type; }
            set { _car_type = value; }
        }
        private string _card_id;
        [DataMember]
        public string card_id
        {
            get { return _card_id; }
            set { _card_id = value; }
        }

        private string _card_type;
        [DataMember]
        public string card_type
        {
            get { return _card_type; }
            set { _card_type = value; }
        }

        private string _spare_berth;
        [DataMember]
        public string spare_berth
        {
            get { return _spare_berth; }
            set { _spare_berth = value; }
        }
        private string _parking_num;
        [DataMember]
        public string parking_num
        {
            get { return _parking_num; }
            set { _parking_num = value; }
        }
        private string _berth_code;
        [DataMember]
        public string berth_code
        {
            get { return _berth_code; }
            set { _berth_code = value; }
        }
        private string _change;
        [DataMember]
        public string change
        {
            get { return _change; }
            set { _change = value; }
        }

        private string _berth_status;
        [DataMember]
        public string berth_status
        {
            get { return _berth_status; }
            set { _berth_status = value; }
        }

    }

    /// <summary>
    /// Reply carrying status and message as raw strings; nothing here interprets them.
    /// </summary>
    [DataContract]
    public class HzReturnData
    {
        private string _status;
        [DataMember]
        public string status
        {
            get { return _status; }
            set { _status = value; }
        }
        private string _message;
        [DataMember]
        public string message
        {
            get { return _message; }
            set { _message = value; }
        }
    } 
}
