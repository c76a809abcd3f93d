namespace ObviTix.CarParkEntranceService {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://webservice.parking.example/", ConfigurationName="CarParkEntranceService.ICarParkEntrance")]
    public interface ICarParkEntrance {
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        ObviTix.CarParkEntranceService.getVersionResponse getVersion(ObviTix.CarParkEntranceService.getVersionRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        ObviTix.CarParkEntranceService.setLoginInfoResponse setLoginInfo(ObviTix.CarParkEntranceService.setLoginInfoRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        ObviTix.CarParkEntranceService.uploadParkingEntranceImgesResponse uploadParkingEntranceImges(ObviTix.CarParkEntranceService.uploadParkingEntranceImgesRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        ObviTix.CarParkEntranceService.sayIloveyouResponse sayIloveyou(ObviTix.CarParkEntranceService.sayIloveyouRequest request);
    }
}
