namespace ObviTix.SHDataServiceReference {
    using System.ServiceModel;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]

    [ServiceContract(ConfigurationName = "SHDataServiceReference.ISHDataWebService")]

    public interface ISHDataWebService

    {

        [OperationContract(Action = "http://tempuri.org/ISHDataWebService/Process_InOutRecords", ReplyAction = "http://tempuri.org/ISHDataWebService/Process_InOutRecordsResponse")]

        void Process_InOutRecords(int InOutRecordId, string userType, string IsInOut, string InOrOutTime, string stopSJ, string totalMoney, string payMoney, string payType);

        [OperationContract(Action = "http://tempuri.org/ISHDataWebService/LoginDT", ReplyAction = "http://tempuri.org/ISHDataWebService/LoginDTResponse")]

        void LoginDT(int OperatorId, string batchCode);

        [OperationContract(Action = "http://tempuri.org/ISHDataWebService/UpLoadTrafficCardChargeDT", ReplyAction = "http://tempuri.org/ISHDataWebService/UpLoadTrafficCardChargeDTResponse")]

        void UpLoadTrafficCardChargeDT(int OperatorId, string batchCode, string bizSn, int tradeType, int recordType, int consumeType, int consumeCardRecordsId);
    }
}
