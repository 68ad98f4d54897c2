[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="setFaceQualityThreshold", WrapperNamespace="http://ws.melnoza.com.br/", IsWrapped=true)]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
public class setFaceQualityThresholdRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
    public int arg0;
    
    public setFaceQualityThresholdRequest() {
    }
    
    public setFaceQualityThresholdRequest(int arg0) {
        this.arg0 = arg0;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class getImageStatusRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="getImageStatus", Namespace="http://ws.melnoza.com.br/", Order=0)]
    public getImageStatusRequestBody Body;
    
    public getImageStatusRequest() {
    }
    
    public getImageStatusRequest(getImageStatusRequestBody Body) {
        this.Body = Body;
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(WrapperName="getFaceQualityThresholdResponse", WrapperNamespace="http://ws.melnoza.com.br/", IsWrapped=true)]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
public class getFaceQualityThresholdResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
    public int @return;
    
    public getFaceQualityThresholdResponse() {
    }
    
    public getFaceQualityThresholdResponse(int @return) {
        this.@return = @return;
    }
}

[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class getImageStatusWithStreamResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="getImageStatusWithStreamResponse", Namespace="http://ws.melnoza.com.br/", Order=0)]
    public getImageStatusWithStreamResponseBody Body;
    
    public getImageStatusWithStreamResponse() {
    }
    
    public getImageStatusWithStreamResponse(getImageStatusWithStreamResponseBody Body) {
        this.Body = Body;
    }
}

[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Namespace="")]
public class getImageStatusWithStreamResponseBody {
    
    [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
    public string @return;
    
    public getImageStatusWithStreamResponseBody() {
    }
    
    public getImageStatusWithStreamResponseBody(string @return) {
        this.@return = @return;
    }
}
