namespace ObviTix.CarParkEntranceService {
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class sayIloveyouResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string @return;
        
        public sayIloveyouResponseBody() {
        }
        
        public sayIloveyouResponseBody(string @return) {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class CarParkEntranceClient : System.ServiceModel.ClientBase<ICarParkEntrance>, ICarParkEntrance {
        
        public CarParkEntranceClient() {
        }
        
        public CarParkEntranceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CarParkEntranceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CarParkEntranceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CarParkEntranceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ObviTix.CarParkEntranceService.getVersionResponse ICarParkEntrance.getVersion(ObviTix.CarParkEntranceService.getVersionRequest request) {
            return base.Channel.getVersion(request);
        }
        
        public string getVersion(string arg0) {
            ObviTix.CarParkEntranceService.getVersionRequest inValue = new ObviTix.CarParkEntranceService.getVersionRequest();
            inValue.Body = new ObviTix.CarParkEntranceService.getVersionRequestBody();
            inValue.Body.arg0 = arg0;
            ObviTix.CarParkEntranceService.getVersionResponse retVal = ((ObviTix.CarParkEntranceService.ICarParkEntrance)(this)).getVersion(inValue);
            return retVal.Body.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ObviTix.CarParkEntranceService.setLoginInfoResponse ICarParkEntrance.setLoginInfo(ObviTix.CarParkEntranceService.setLoginInfoRequest request) {
            return base.Channel.setLoginInfo(request);
        }
        
        public string setLoginInfo(string arg0, string arg1, string arg2) {
            ObviTix.CarParkEntranceService.setLoginInfoRequest inValue = new ObviTix.CarParkEntranceService.setLoginInfoRequest();
            inValue.Body = new ObviTix.CarParkEntranceService.setLoginInfoRequestBody();
            inValue.Body.arg0 = arg0;
            inValue.Body.arg1 = arg1;
            inValue.Body.arg2 = arg2;
            ObviTix.CarParkEntranceService.setLoginInfoResponse retVal = ((ObviTix.CarParkEntranceService.ICarParkEntrance)(this)).setLoginInfo(inValue);
            return retVal.Body.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ObviTix.CarParkEntranceService.uploadParkingEntranceImgesResponse ObviTix.CarParkEntranceService.ICarParkEntrance.uploadParkingEntranceImges(ObviTix.CarParkEntranceService.uploadParkingEntranceImgesRequest request) {
            return base.Channel.uploadParkingEntranceImges(request);
        }
        
        public int uploadParkingEntranceImges(int arg0, string arg1, string arg2, string arg3, string arg4) {
            ObviTix.CarParkEntranceService.uploadParkingEntranceImgesRequest inValue = new ObviTix.CarParkEntranceService.uploadParkingEntranceImgesRequest();
            inValue.Body = new ObviTix.CarParkEntranceService.uploadParkingEntranceImgesRequestBody();
            inValue.Body.arg0 = arg0;
            inValue.Body.arg1 = arg1;
            inValue.Body.arg2 = arg2;
            inValue.Body.arg3 = arg3;
            inValue.Body.arg4 = arg4;
            ObviTix.CarParkEntranceService.uploadParkingEntranceImgesResponse retVal = ((ObviTix.CarParkEntranceService.ICarParkEntrance)(this)).uploadParkingEntranceImges(inValue);
            return retVal.Body.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ObviTix.CarParkEntranceService.sayIloveyouResponse ICarParkEntrance.sayIloveyou(ObviTix.CarParkEntranceService.sayIloveyouRequest request) {
            return base.Channel.sayIloveyou(request);
        }
        
        public string sayIloveyou() {
            ObviTix.CarParkEntranceService.sayIloveyouRequest inValue = new ObviTix.CarParkEntranceService.sayIloveyouRequest();
            inValue.Body = new ObviTix.CarParkEntranceService.sayIloveyouRequestBody();
            ObviTix.CarParkEntranceService.sayIloveyouResponse retVal = ((ObviTix.CarParkEntranceService.ICarParkEntrance)(this)).sayIloveyou(inValue);
            return retVal.Body.@return;
        }
    }
}
