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

// The other half of the generated proxy: the message classes FacesValidationFacade (.2) and FacesValidationFacadeClient use.
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="setFaceQualityThresholdResponse", WrapperNamespace="http://ws.melnoza.com.br/", IsWrapped=true)]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
public class setFaceQualityThresholdResponse {
    
    public setFaceQualityThresholdResponse() {
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Runtime.Serialization.DataContractAttribute(Namespace="")]
public class getImageStatusRequestBody {
    
    [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
    public string arg0;
    
    public getImageStatusRequestBody() {
    }
    
    public getImageStatusRequestBody(string arg0) {
        this.arg0 = arg0;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
public class getImageStatusResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="getImageStatusResponse", Namespace="http://ws.melnoza.com.br/", Order=0)]
    public getImageStatusResponseBody Body;
    
    public getImageStatusResponse() {
    }
    
    public getImageStatusResponse(getImageStatusResponseBody Body) {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Runtime.Serialization.DataContractAttribute(Namespace="")]
public class getImageStatusResponseBody {
    
    [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
    public string @return;
    
    public getImageStatusResponseBody() {
    }
    
    public getImageStatusResponseBody(string @return) {
        this.@return = @return;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="getFaceQualityThreshold", WrapperNamespace="http://ws.melnoza.com.br/", IsWrapped=true)]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
public class getFaceQualityThresholdRequest {
    
    public getFaceQualityThresholdRequest() {
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
public class getImageStatusWithStreamRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="getImageStatusWithStream", Namespace="http://ws.melnoza.com.br/", Order=0)]
    public getImageStatusWithStreamRequestBody Body;
    
    public getImageStatusWithStreamRequest() {
    }
    
    public getImageStatusWithStreamRequest(getImageStatusWithStreamRequestBody Body) {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Runtime.Serialization.DataContractAttribute(Namespace="")]
public class getImageStatusWithStreamRequestBody {
    
    [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
    public byte[] arg0;
    
    [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
    public string arg1;
    
    public getImageStatusWithStreamRequestBody() {
    }
    
    public getImageStatusWithStreamRequestBody(byte[] arg0, string arg1) {
        this.arg0 = arg0;
        this.arg1 = arg1;
    }
}

// The fault details FacesValidationFacade (.2) names in its FaultContract attributes.
namespace Melnoza.BrinoTra.Application.ViewModel.Estudantil
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Emp1FacesValidationException", Namespace="http://ws.provider.example/")]
    public class Emp1FacesValidationException
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string message { get; set; }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="IOException", Namespace="http://ws.provider.example/")]
    public class IOException
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string message { get; set; }
    }
}
