[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://ws.provider.example/", ConfigurationName="FacesValidationFacade")]
public interface FacesValidationFacade
{
    
    [System.ServiceModel.OperationContractAttribute(Action="http://ws.provider.example/FacesValidationFacade/setFaceQualityThresholdRequest", ReplyAction="http://ws.provider.example/FacesValidationFacade/setFaceQualityThresholdResponse")]
    setFaceQualityThresholdResponse setFaceQualityThreshold(setFaceQualityThresholdRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://ws.provider.example/FacesValidationFacade/setFaceQualityThresholdRequest", ReplyAction="http://ws.provider.example/FacesValidationFacade/setFaceQualityThresholdResponse")]
    System.Threading.Tasks.Task<setFaceQualityThresholdResponse> setFaceQualityThresholdAsync(setFaceQualityThresholdRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://ws.provider.example/FacesValidationFacade/getImageStatusRequest", ReplyAction="http://ws.provider.example/FacesValidationFacade/getImageStatusResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(Melnoza.BrinoTra.Application.ViewModel.Estudantil.Emp1FacesValidationException), Action="http://ws.provider.example/FacesValidationFacade/getImageStatus/Fault/Emp1FacesValidati" +
        "onException", Name="Emp1FacesValidationException")]
    getImageStatusResponse getImageStatus(getImageStatusRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://ws.provider.example/FacesValidationFacade/getImageStatusRequest", ReplyAction="http://ws.provider.example/FacesValidationFacade/getImageStatusResponse")]
    System.Threading.Tasks.Task<getImageStatusResponse> getImageStatusAsync(getImageStatusRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://ws.provider.example/FacesValidationFacade/getFaceQualityThresholdRequest", ReplyAction="http://ws.provider.example/FacesValidationFacade/getFaceQualityThresholdResponse")]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    getFaceQualityThresholdResponse getFaceQualityThreshold(getFaceQualityThresholdRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://ws.provider.example/FacesValidationFacade/getFaceQualityThresholdRequest", ReplyAction="http://ws.provider.example/FacesValidationFacade/getFaceQualityThresholdResponse")]
    System.Threading.Tasks.Task<getFaceQualityThresholdResponse> getFaceQualityThresholdAsync(getFaceQualityThresholdRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://ws.provider.example/FacesValidationFacade/getImageStatusWithStreamRequest", ReplyAction="http://ws.provider.example/FacesValidationFacade/getImageStatusWithStreamResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(Melnoza.BrinoTra.Application.ViewModel.Estudantil.IOException), Action="http://ws.provider.example/FacesValidationFacade/getImageStatusWithStream/Fault/IOExceptio" +
        "n", Name="IOException")]
    [System.ServiceModel.FaultContractAttribute(typeof(Melnoza.BrinoTra.Application.ViewModel.Estudantil.Emp1FacesValidationException), Action="http://ws.provider.example/FacesValidationFacade/getImageStatusWithStream/Fault/Emp1Fa" +
        "cesValidationException", Name="Emp1FacesValidationException")]
    getImageStatusWithStreamResponse getImageStatusWithStream(getImageStatusWithStreamRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://ws.provider.example/FacesValidationFacade/getImageStatusWithStreamRequest", ReplyAction="http://ws.provider.example/FacesValidationFacade/getImageStatusWithStreamResponse")]
    System.Threading.Tasks.Task<getImageStatusWithStreamResponse> getImageStatusWithStreamAsync(getImageStatusWithStreamRequest request);
}
