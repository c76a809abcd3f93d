namespace ObviTix.SHDataServiceReference {
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class SHDataWebServiceClient : System.ServiceModel.ClientBase<ISHDataWebService>, ISHDataWebService {
        
        public SHDataWebServiceClient() {
        }
        
        public SHDataWebServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public SHDataWebServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SHDataWebServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SHDataWebServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void Process_InOutRecords(int InOutRecordId, string userType, string IsInOut, string InOrOutTime, string stopSJ, string totalMoney, string payMoney, string payType) {
            base.Channel.Process_InOutRecords(InOutRecordId, userType, IsInOut, InOrOutTime, stopSJ, totalMoney, payMoney, payType);
        }
        
        public void LoginDT(int OperatorId, string batchCode) {
            base.Channel.LoginDT(OperatorId, batchCode);
        }
        
        public void UpLoadTrafficCardChargeDT(int OperatorId, string batchCode, string bizSn, int tradeType, int recordType, int consumeType, int consumeCardRecordsId) {
            base.Channel.UpLoadTrafficCardChargeDT(OperatorId, batchCode, bizSn, tradeType, recordType, consumeType, consumeCardRecordsId);
        }
    }
}
