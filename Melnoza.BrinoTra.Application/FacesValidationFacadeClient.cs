using System.ServiceModel;
using System.Threading.Tasks;
using System.ServiceModel.Channels;


[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class FacesValidationFacadeClient : System.ServiceModel.ClientBase<FacesValidationFacade>, FacesValidationFacade {
    private static readonly string _defaultEndpoint =  "http://203.0.113.30:21024/facesvalidationservice";

    public FacesValidationFacadeClient() : 
            base(new BasicHttpBinding(), new EndpointAddress("http://203.0.113.30:21024/facesvalidationservice"))
    {
    }
    
    public FacesValidationFacadeClient(string endpointConfigurationName) : 
            base(new BasicHttpBinding(), new EndpointAddress(FacesValidationFacadeClient._defaultEndpoint))
    {
    }
    
    public FacesValidationFacadeClient(string endpointConfigurationName, string remoteAddress) : 
            base(new BasicHttpBinding(), new EndpointAddress(remoteAddress))
    {
    }
    
    public FacesValidationFacadeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(new BasicHttpBinding(), remoteAddress)
    {
    }
    
    public FacesValidationFacadeClient(Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress)
    {
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    setFaceQualityThresholdResponse FacesValidationFacade.setFaceQualityThreshold(setFaceQualityThresholdRequest request) {
        return base.Channel.setFaceQualityThreshold(request);
    }
    
    public void setFaceQualityThreshold(int arg0) {
        setFaceQualityThresholdRequest inValue = new setFaceQualityThresholdRequest();
        inValue.arg0 = arg0;
        setFaceQualityThresholdResponse retVal = ((FacesValidationFacade)(this)).setFaceQualityThreshold(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<setFaceQualityThresholdResponse> FacesValidationFacade.setFaceQualityThresholdAsync(setFaceQualityThresholdRequest request) {
        return base.Channel.setFaceQualityThresholdAsync(request);
    }
    
    public System.Threading.Tasks.Task<setFaceQualityThresholdResponse> setFaceQualityThresholdAsync(int arg0) {
        setFaceQualityThresholdRequest inValue = new setFaceQualityThresholdRequest();
        inValue.arg0 = arg0;
        return ((FacesValidationFacade)(this)).setFaceQualityThresholdAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    getImageStatusResponse FacesValidationFacade.getImageStatus(getImageStatusRequest request) {
        return base.Channel.getImageStatus(request);
    }
    
    public string getImageStatus(string arg0) {
        getImageStatusRequest inValue = new getImageStatusRequest();
        inValue.Body = new getImageStatusRequestBody();
        inValue.Body.arg0 = arg0;
        getImageStatusResponse retVal = ((FacesValidationFacade)(this)).getImageStatus(inValue);
        return retVal.Body.@return;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<getImageStatusResponse> FacesValidationFacade.getImageStatusAsync(getImageStatusRequest request) {
        return base.Channel.getImageStatusAsync(request);
    }
    
    public System.Threading.Tasks.Task<getImageStatusResponse> getImageStatusAsync(string arg0) {
        getImageStatusRequest inValue = new getImageStatusRequest();
        inValue.Body = new getImageStatusRequestBody();
        inValue.Body.arg0 = arg0;
        return ((FacesValidationFacade)(this)).getImageStatusAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    getFaceQualityThresholdResponse FacesValidationFacade.getFaceQualityThreshold(getFaceQualityThresholdRequest request) {
        return base.Channel.getFaceQualityThreshold(request);
    }
    
    public int getFaceQualityThreshold() {
        getFaceQualityThresholdRequest inValue = new getFaceQualityThresholdRequest();
        getFaceQualityThresholdResponse retVal = ((FacesValidationFacade)(this)).getFaceQualityThreshold(inValue);
        return retVal.@return;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<getFaceQualityThresholdResponse> FacesValidationFacade.getFaceQualityThresholdAsync(getFaceQualityThresholdRequest request) {
        return base.Channel.getFaceQualityThresholdAsync(request);
    }
    
    public System.Threading.Tasks.Task<getFaceQualityThresholdResponse> getFaceQualityThresholdAsync() {
        getFaceQualityThresholdRequest inValue = new getFaceQualityThresholdRequest();
        return ((FacesValidationFacade)(this)).getFaceQualityThresholdAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    getImageStatusWithStreamResponse FacesValidationFacade.getImageStatusWithStream(getImageStatusWithStreamRequest request) {
        return base.Channel.getImageStatusWithStream(request);
    }
    
    public string getImageStatusWithStream(byte[] arg0, string arg1) {
        getImageStatusWithStreamRequest inValue = new getImageStatusWithStreamRequest();
        inValue.Body = new getImageStatusWithStreamRequestBody();
        inValue.Body.arg0 = arg0;
        inValue.Body.arg1 = arg1;
        getImageStatusWithStreamResponse retVal = ((FacesValidationFacade)(this)).getImageStatusWithStream(inValue);
        return retVal.Body.@return;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<getImageStatusWithStreamResponse> FacesValidationFacade.getImageStatusWithStreamAsync(getImageStatusWithStreamRequest request) {
        return base.Channel.getImageStatusWithStreamAsync(request);
    }
    
    public System.Threading.Tasks.Task<getImageStatusWithStreamResponse> getImageStatusWithStreamAsync(byte[] arg0, string arg1) {
        getImageStatusWithStreamRequest inValue = new getImageStatusWithStreamRequest();
        inValue.Body = new getImageStatusWithStreamRequestBody();
        inValue.Body.arg0 = arg0;
        inValue.Body.arg1 = arg1;
        return ((FacesValidationFacade)(this)).getImageStatusWithStreamAsync(inValue);
    }
}
