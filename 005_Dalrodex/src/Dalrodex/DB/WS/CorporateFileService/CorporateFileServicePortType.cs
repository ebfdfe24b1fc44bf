namespace Dalrodex.DB.WS.CorporateFileService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://bxd.fi/CorporateFileService", ConfigurationName="CorporateFileServicePortType", ProtectionLevel=System.Net.Security.ProtectionLevel.Sign)]
    
    public interface CorporateFileServicePortType {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.FaultContractAttribute(typeof(Dalrodex.DB.WS.CorporateFileService.model.bxd.fi.FileServiceFaultDetail), Action="", Name="FileServiceFaultElement")]
        Dalrodex.DB.WS.CorporateFileService.uploadFileResponse1 uploadFile(Dalrodex.DB.WS.CorporateFileService.uploadFileRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.FaultContractAttribute(typeof(Dalrodex.DB.WS.CorporateFileService.model.bxd.fi.FileServiceFaultDetail), Action="", Name="FileServiceFaultElement")]
        Dalrodex.DB.WS.CorporateFileService.downloadFileListResponse1 downloadFileList(Dalrodex.DB.WS.CorporateFileService.downloadFileListRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.FaultContractAttribute(typeof(Dalrodex.DB.WS.CorporateFileService.model.bxd.fi.FileServiceFaultDetail), Action="", Name="FileServiceFaultElement")]
        Dalrodex.DB.WS.CorporateFileService.downloadFileResponse1 downloadFile(Dalrodex.DB.WS.CorporateFileService.downloadFileRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.FaultContractAttribute(typeof(Dalrodex.DB.WS.CorporateFileService.model.bxd.fi.FileServiceFaultDetail), Action="", Name="FileServiceFaultElement")]
        Dalrodex.DB.WS.CorporateFileService.deleteFileResponse1 deleteFile(Dalrodex.DB.WS.CorporateFileService.deleteFileRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.FaultContractAttribute(typeof(Dalrodex.DB.WS.CorporateFileService.model.bxd.fi.FileServiceFaultDetail), Action="", Name="FileServiceFaultElement")]
        Dalrodex.DB.WS.CorporateFileService.getUserInfoResponse1 getUserInfo(Dalrodex.DB.WS.CorporateFileService.getUserInfoRequest1 request);
    }
}
