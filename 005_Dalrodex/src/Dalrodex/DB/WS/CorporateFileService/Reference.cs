namespace Dalrodex.DB.WS.CorporateFileService.model.bxd.fi {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://model.bxd.fi")]
    public partial class FileServiceFaultDetail {
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string onOperation { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string returnCode { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string returnText { get; set; }
    }
}
namespace Dalrodex.DB.WS.CorporateFileService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://model.bxd.fi")]
    public partial class RequestHeader {
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string SenderId { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string RequestId { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public System.DateTime Timestamp { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string Language { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string UserAgent { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string ReceiverId { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://model.bxd.fi")]
    public partial class ResponseHeader {
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string SenderId { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string RequestId { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public System.DateTime Timestamp { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string ResponseCode { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string ResponseText { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string ReceiverId { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://model.bxd.fi")]
    public partial class DownloadFileListRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public RequestHeader RequestHeader { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=1)]
        public byte[] ApplicationRequest { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://model.bxd.fi")]
    public partial class DownloadFileListResponse {
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public ResponseHeader ResponseHeader { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=1)]
        public byte[] ApplicationResponse { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://model.bxd.fi")]
    public partial class DownloadFileRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public RequestHeader RequestHeader { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=1)]
        public byte[] ApplicationRequest { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://model.bxd.fi")]
    public partial class DownloadFileResponse {
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public ResponseHeader ResponseHeader { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=1)]
        public byte[] ApplicationResponse { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://model.bxd.fi")]
    public partial class UploadFileRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public RequestHeader RequestHeader { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=1)]
        public byte[] ApplicationRequest { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://model.bxd.fi")]
    public partial class UploadFileResponse {
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public ResponseHeader ResponseHeader { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=1)]
        public byte[] ApplicationResponse { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class uploadFileRequest1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://bxd.fi/CorporateFileService", Order=0)]
        public Dalrodex.DB.WS.CorporateFileService.UploadFileRequest uploadFilein;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class uploadFileResponse1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://bxd.fi/CorporateFileService", Order=0)]
        public Dalrodex.DB.WS.CorporateFileService.UploadFileResponse uploadFileout;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class downloadFileListRequest1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://bxd.fi/CorporateFileService", Order=0)]
        public Dalrodex.DB.WS.CorporateFileService.DownloadFileListRequest downloadFileListin;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class downloadFileListResponse1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://bxd.fi/CorporateFileService", Order=0)]
        public Dalrodex.DB.WS.CorporateFileService.DownloadFileListResponse downloadFileListout;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class downloadFileRequest1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://bxd.fi/CorporateFileService", Order=0)]
        public Dalrodex.DB.WS.CorporateFileService.DownloadFileRequest downloadFilein;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class downloadFileResponse1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://bxd.fi/CorporateFileService", Order=0)]
        public Dalrodex.DB.WS.CorporateFileService.DownloadFileResponse downloadFileout;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class deleteFileRequest1 {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class deleteFileResponse1 {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getUserInfoRequest1 {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getUserInfoResponse1 {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class CorporateFileServicePortTypeClient : System.ServiceModel.ClientBase<Dalrodex.DB.WS.CorporateFileService.CorporateFileServicePortType>, Dalrodex.DB.WS.CorporateFileService.CorporateFileServicePortType {
        
        public CorporateFileServicePortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        Dalrodex.DB.WS.CorporateFileService.uploadFileResponse1 Dalrodex.DB.WS.CorporateFileService.CorporateFileServicePortType.uploadFile(Dalrodex.DB.WS.CorporateFileService.uploadFileRequest1 request) {
            return base.Channel.uploadFile(request);
        }
        
        public Dalrodex.DB.WS.CorporateFileService.UploadFileResponse uploadFile(Dalrodex.DB.WS.CorporateFileService.UploadFileRequest uploadFilein) {
            Dalrodex.DB.WS.CorporateFileService.uploadFileRequest1 inValue = new Dalrodex.DB.WS.CorporateFileService.uploadFileRequest1();
            inValue.uploadFilein = uploadFilein;
            return ((Dalrodex.DB.WS.CorporateFileService.CorporateFileServicePortType)(this)).uploadFile(inValue).uploadFileout;
        }
        
        Dalrodex.DB.WS.CorporateFileService.downloadFileListResponse1 Dalrodex.DB.WS.CorporateFileService.CorporateFileServicePortType.downloadFileList(Dalrodex.DB.WS.CorporateFileService.downloadFileListRequest1 request) {
            return base.Channel.downloadFileList(request);
        }
        
        public Dalrodex.DB.WS.CorporateFileService.DownloadFileListResponse downloadFileList(Dalrodex.DB.WS.CorporateFileService.DownloadFileListRequest downloadFileListin) {
            Dalrodex.DB.WS.CorporateFileService.downloadFileListRequest1 inValue = new Dalrodex.DB.WS.CorporateFileService.downloadFileListRequest1();
            inValue.downloadFileListin = downloadFileListin;
            return ((Dalrodex.DB.WS.CorporateFileService.CorporateFileServicePortType)(this)).downloadFileList(inValue).downloadFileListout;
        }
        
        Dalrodex.DB.WS.CorporateFileService.downloadFileResponse1 Dalrodex.DB.WS.CorporateFileService.CorporateFileServicePortType.downloadFile(Dalrodex.DB.WS.CorporateFileService.downloadFileRequest1 request) {
            return base.Channel.downloadFile(request);
        }
        
        public Dalrodex.DB.WS.CorporateFileService.DownloadFileResponse downloadFile(Dalrodex.DB.WS.CorporateFileService.DownloadFileRequest downloadFilein) {
            Dalrodex.DB.WS.CorporateFileService.downloadFileRequest1 inValue = new Dalrodex.DB.WS.CorporateFileService.downloadFileRequest1();
            inValue.downloadFilein = downloadFilein;
            return ((Dalrodex.DB.WS.CorporateFileService.CorporateFileServicePortType)(this)).downloadFile(inValue).downloadFileout;
        }
        
        Dalrodex.DB.WS.CorporateFileService.deleteFileResponse1 Dalrodex.DB.WS.CorporateFileService.CorporateFileServicePortType.deleteFile(Dalrodex.DB.WS.CorporateFileService.deleteFileRequest1 request) {
            return base.Channel.deleteFile(request);
        }
        
        Dalrodex.DB.WS.CorporateFileService.getUserInfoResponse1 Dalrodex.DB.WS.CorporateFileService.CorporateFileServicePortType.getUserInfo(Dalrodex.DB.WS.CorporateFileService.getUserInfoRequest1 request) {
            return base.Channel.getUserInfo(request);
        }
    }
}
