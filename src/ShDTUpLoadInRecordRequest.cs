/*
 * Defines two shapes for data-contract serialization, one holding nine string slots and one a
 * request body. ParamList holds nine string slots, SP001 to SP009, each a property over its own
 * private backing field. ShDTUpLoadInRecordRequest bundles a sequence number, a fixed code, a
 * CommRequest, a uid and a list of InRecordBusinessLogList entries. Neither class checks or
 * changes values. The only behaviour comes from the attributes, which mark each member for
 * serialization and fix its Order.
 */
namespace ObviTix
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The DataMember Order values run 0 through 8 and match each slot number minus one, so SP001
    /// is written first and SP009 last.
    /// </summary>
    [DataContract]
    public class ParamList
    {
        private string sp001;
        private string sp002;
        private string sp003;
        private string sp004;
        private string sp005;
        private string sp006;
        private string sp007;
        private string sp008;
        private string sp009;

        [DataMember(Order=0)]
        public string SP001
        {
            get => 
                this.sp001;
            set => 
                this.sp001 = value;
        }

        [DataMember(Order=1)]
        public string SP002
        {
            get => 
                this.sp002;
            set => 
                this.sp002 = value;
        }

        [DataMember(Order=2)]
        public string SP003
        {
            get => 
                this.sp003;
            set => 
                this.sp003 = value;
        }

        [DataMember(Order=3)]
        public string SP004
        {
            get => 
                this.sp004;
            set => 
                this.sp004 = value;
        }

        [DataMember(Order=4)]
        public string SP005
        {
            get => 
                this.sp005;
            set => 
                this.sp005 = value;
        }

        [DataMember(Order=5)]
        public string SP006
        {
            get => 
                this.sp006;
            set => 
                this.sp006 = value;
        }

        [DataMember(Order=6)]
        public string SP007
        {
            get => 
                this.sp007;
            set => 
                this.sp007 = value;
        }

        [DataMember(Order=7)]
        public string SP008
        {
            get => 
                this.sp008;
            set => 
                this.sp008 = value;
        }

        [DataMember(Order=8)]
        public string SP009
        {
            get => 
                this.sp009;
            set => 
                this.sp009 = value;
        }
    }

    /// <summary>
    /// No constructor is declared, so seqno starts at 0 and every reference member starts null
    /// until a caller sets it.
    /// </summary>
    [DataContract]
    public class ShDTUpLoadInRecordRequest
    {
        private int seqnoValue;
        private CommRequest commRequestValue;
        private string uidValue;
        private List<InRecordBusinessLogList> businessLogListValue;

        [DataMember(Order=0)]
        public int seqno
        {
            get => 
                this.seqnoValue;
            set => 
                this.seqnoValue = value;
        }

        /// <summary>
        /// This is a public field rather than a property, but it still serializes at position 1,
        /// between seqno and commRequest. Instances built with new get "131" from the initializer,
        /// and callers may overwrite it.
        /// </summary>
        [DataMember(Order=1)]
        public string code = "131";

        [DataMember(Order=2)]
        public CommRequest commRequest
        {
            get => 
                this.commRequestValue;
            set => 
                this.commRequestValue = value;
        }

        [DataMember(Order=3)]
        public string uid
        {
            get => 
                this.uidValue;
            set => 
                this.uidValue = value;
        }

        /// <summary>
        /// The setter stores the caller's list reference as given. The class never creates a list,
        /// so this stays null unless one is assigned.
        /// </summary>
        [DataMember(Order=4)]
        public List<InRecordBusinessLogList> businessLogList
        {
            get => 
                this.businessLogListValue;
            set => 
                this.businessLogListValue = value;
        }
    }
}
