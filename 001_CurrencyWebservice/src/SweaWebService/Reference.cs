namespace CurrencyWebservice.SweaWebService {
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getInterestAndExchangeGroupNamesResponse", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getInterestAndExchangeGroupNamesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        public Group[] @return;
        
        public getInterestAndExchangeGroupNamesResponse() {
        }
        
        public getInterestAndExchangeGroupNamesResponse(Group[] @return) {
            this.@return = @return;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAllCrossNamesResponse", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getAllCrossNamesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        public Series[] @return;
        
        public getAllCrossNamesResponse() {
        }
        
        public getAllCrossNamesResponse(Series[] @return) {
            this.@return = @return;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCalendarDaysResponse", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getCalendarDaysResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        public CalendarDay[] @return;
        
        public getCalendarDaysResponse() {
        }
        
        public getCalendarDaysResponse(CalendarDay[] @return) {
            this.@return = @return;
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getInterestAndExchangeNames", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getInterestAndExchangeNamesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int groupid;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CurrencyWebservice.SweaWebService.LanguageType languageid;
        
        public getInterestAndExchangeNamesRequest() {
        }
        
        public getInterestAndExchangeNamesRequest(int groupid, CurrencyWebservice.SweaWebService.LanguageType languageid) {
            this.groupid = groupid;
            this.languageid = languageid;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getMonthlyAverageExchangeRates", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getMonthlyAverageExchangeRatesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int year;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int month;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CurrencyWebservice.SweaWebService.LanguageType languageid;
        
        public getMonthlyAverageExchangeRatesRequest() {
        }
        
        public getMonthlyAverageExchangeRatesRequest(int year, int month, CurrencyWebservice.SweaWebService.LanguageType languageid) {
            this.year = year;
            this.month = month;
            this.languageid = languageid;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getInterestAndExchangeGroupNames", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getInterestAndExchangeGroupNamesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CurrencyWebservice.SweaWebService.LanguageType languageid;
        
        public getInterestAndExchangeGroupNamesRequest() {
        }
        
        public getInterestAndExchangeGroupNamesRequest(CurrencyWebservice.SweaWebService.LanguageType languageid) {
            this.languageid = languageid;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCrossRates", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getCrossRatesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CurrencyWebservice.SweaWebService.CrossRequestParameters crossRequestParameters;
        
        public getCrossRatesRequest() {
        }
        
        public getCrossRatesRequest(CurrencyWebservice.SweaWebService.CrossRequestParameters crossRequestParameters) {
            this.crossRequestParameters = crossRequestParameters;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAllCrossNames", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getAllCrossNamesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CurrencyWebservice.SweaWebService.LanguageType languageid;
        
        public getAllCrossNamesRequest() {
        }
        
        public getAllCrossNamesRequest(CurrencyWebservice.SweaWebService.LanguageType languageid) {
            this.languageid = languageid;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCalendarDays", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getCalendarDaysRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime datefrom;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime dateto;
        
        public getCalendarDaysRequest() {
        }
        
        public getCalendarDaysRequest(System.DateTime datefrom, System.DateTime dateto) {
            this.datefrom = datefrom;
            this.dateto = dateto;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAnnualAverageExchangeRates", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getAnnualAverageExchangeRatesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int year;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int month;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CurrencyWebservice.SweaWebService.LanguageType languageid;
        
        public getAnnualAverageExchangeRatesRequest() {
        }
        
        public getAnnualAverageExchangeRatesRequest(int year, int month, CurrencyWebservice.SweaWebService.LanguageType languageid) {
            this.year = year;
            this.month = month;
            this.languageid = languageid;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getInterestAndExchangeRates", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getInterestAndExchangeRatesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CurrencyWebservice.SweaWebService.SearchRequestParameters searchRequestParameters;
        
        public getInterestAndExchangeRatesRequest() {
        }
        
        public getInterestAndExchangeRatesRequest(CurrencyWebservice.SweaWebService.SearchRequestParameters searchRequestParameters) {
            this.searchRequestParameters = searchRequestParameters;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getLatestInterestAndExchangeRates", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getLatestInterestAndExchangeRatesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CurrencyWebservice.SweaWebService.LanguageType languageid;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("seriesid", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] seriesid;
        
        public getLatestInterestAndExchangeRatesRequest() {
        }
        
        public getLatestInterestAndExchangeRatesRequest(CurrencyWebservice.SweaWebService.LanguageType languageid, string[] seriesid) {
            this.languageid = languageid;
            this.seriesid = seriesid;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getInterestAndExchangeNamesResponse", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getInterestAndExchangeNamesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        public CurrencyWebservice.SweaWebService.GroupSeries[] @return;
        
        public getInterestAndExchangeNamesResponse() {
        }
        
        public getInterestAndExchangeNamesResponse(CurrencyWebservice.SweaWebService.GroupSeries[] @return) {
            this.@return = @return;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getMonthlyAverageExchangeRatesResponse", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getMonthlyAverageExchangeRatesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        public CurrencyWebservice.SweaWebService.Result @return;
        
        public getMonthlyAverageExchangeRatesResponse() {
        }
        
        public getMonthlyAverageExchangeRatesResponse(CurrencyWebservice.SweaWebService.Result @return) {
            this.@return = @return;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCrossRatesResponse", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getCrossRatesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        public CurrencyWebservice.SweaWebService.CrossResult @return;
        
        public getCrossRatesResponse() {
        }
        
        public getCrossRatesResponse(CurrencyWebservice.SweaWebService.CrossResult @return) {
            this.@return = @return;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAnnualAverageExchangeRatesResponse", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getAnnualAverageExchangeRatesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        public CurrencyWebservice.SweaWebService.Result @return;
        
        public getAnnualAverageExchangeRatesResponse() {
        }
        
        public getAnnualAverageExchangeRatesResponse(CurrencyWebservice.SweaWebService.Result @return) {
            this.@return = @return;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getInterestAndExchangeRatesResponse", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getInterestAndExchangeRatesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        public CurrencyWebservice.SweaWebService.Result @return;
        
        public getInterestAndExchangeRatesResponse() {
        }
        
        public getInterestAndExchangeRatesResponse(CurrencyWebservice.SweaWebService.Result @return) {
            this.@return = @return;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getLatestInterestAndExchangeRatesResponse", WrapperNamespace="http://swea.riksbank.se/xsd", IsWrapped=true)]
    public partial class getLatestInterestAndExchangeRatesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://swea.riksbank.se/xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        public CurrencyWebservice.SweaWebService.Result @return;
        
        public getLatestInterestAndExchangeRatesResponse() {
        }
        
        public getLatestInterestAndExchangeRatesResponse(CurrencyWebservice.SweaWebService.Result @return) {
            this.@return = @return;
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class SweaWebServicePortTypeClient : System.ServiceModel.ClientBase<CurrencyWebservice.SweaWebService.SweaWebServicePortType>, CurrencyWebservice.SweaWebService.SweaWebServicePortType {
        
        public SweaWebServicePortTypeClient() {
        }
        
        public SweaWebServicePortTypeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public SweaWebServicePortTypeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SweaWebServicePortTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SweaWebServicePortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CurrencyWebservice.SweaWebService.getInterestAndExchangeNamesResponse CurrencyWebservice.SweaWebService.SweaWebServicePortType.getInterestAndExchangeNames(CurrencyWebservice.SweaWebService.getInterestAndExchangeNamesRequest request) {
            return base.Channel.getInterestAndExchangeNames(request);
        }
        
        public CurrencyWebservice.SweaWebService.GroupSeries[] getInterestAndExchangeNames(int groupid, CurrencyWebservice.SweaWebService.LanguageType languageid) {
            CurrencyWebservice.SweaWebService.getInterestAndExchangeNamesRequest inValue = new CurrencyWebservice.SweaWebService.getInterestAndExchangeNamesRequest();
            inValue.groupid = groupid;
            inValue.languageid = languageid;
            CurrencyWebservice.SweaWebService.getInterestAndExchangeNamesResponse retVal = ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getInterestAndExchangeNames(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getInterestAndExchangeNamesResponse> CurrencyWebservice.SweaWebService.SweaWebServicePortType.getInterestAndExchangeNamesAsync(CurrencyWebservice.SweaWebService.getInterestAndExchangeNamesRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.getInterestAndExchangeNames(request));
        }
        
        public System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getInterestAndExchangeNamesResponse> getInterestAndExchangeNamesAsync(int groupid, CurrencyWebservice.SweaWebService.LanguageType languageid) {
            CurrencyWebservice.SweaWebService.getInterestAndExchangeNamesRequest inValue = new CurrencyWebservice.SweaWebService.getInterestAndExchangeNamesRequest();
            inValue.groupid = groupid;
            inValue.languageid = languageid;
            return ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getInterestAndExchangeNamesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CurrencyWebservice.SweaWebService.getMonthlyAverageExchangeRatesResponse CurrencyWebservice.SweaWebService.SweaWebServicePortType.getMonthlyAverageExchangeRates(CurrencyWebservice.SweaWebService.getMonthlyAverageExchangeRatesRequest request) {
            return base.Channel.getMonthlyAverageExchangeRates(request);
        }
        
        public CurrencyWebservice.SweaWebService.Result getMonthlyAverageExchangeRates(int year, int month, CurrencyWebservice.SweaWebService.LanguageType languageid) {
            CurrencyWebservice.SweaWebService.getMonthlyAverageExchangeRatesRequest inValue = new CurrencyWebservice.SweaWebService.getMonthlyAverageExchangeRatesRequest();
            inValue.year = year;
            inValue.month = month;
            inValue.languageid = languageid;
            CurrencyWebservice.SweaWebService.getMonthlyAverageExchangeRatesResponse retVal = ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getMonthlyAverageExchangeRates(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getMonthlyAverageExchangeRatesResponse> CurrencyWebservice.SweaWebService.SweaWebServicePortType.getMonthlyAverageExchangeRatesAsync(CurrencyWebservice.SweaWebService.getMonthlyAverageExchangeRatesRequest request) {
            return base.Channel.getMonthlyAverageExchangeRatesAsync(request);
        }
        
        public System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getMonthlyAverageExchangeRatesResponse> getMonthlyAverageExchangeRatesAsync(int year, int month, CurrencyWebservice.SweaWebService.LanguageType languageid) {
            CurrencyWebservice.SweaWebService.getMonthlyAverageExchangeRatesRequest inValue = new CurrencyWebservice.SweaWebService.getMonthlyAverageExchangeRatesRequest();
            inValue.year = year;
            inValue.month = month;
            inValue.languageid = languageid;
            return ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getMonthlyAverageExchangeRatesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CurrencyWebservice.SweaWebService.getInterestAndExchangeGroupNamesResponse CurrencyWebservice.SweaWebService.SweaWebServicePortType.getInterestAndExchangeGroupNames(CurrencyWebservice.SweaWebService.getInterestAndExchangeGroupNamesRequest request) {
            return base.Channel.getInterestAndExchangeGroupNames(request);
        }
        
        public CurrencyWebservice.SweaWebService.Group[] getInterestAndExchangeGroupNames(CurrencyWebservice.SweaWebService.LanguageType languageid) {
            CurrencyWebservice.SweaWebService.getInterestAndExchangeGroupNamesRequest inValue = new CurrencyWebservice.SweaWebService.getInterestAndExchangeGroupNamesRequest();
            inValue.languageid = languageid;
            CurrencyWebservice.SweaWebService.getInterestAndExchangeGroupNamesResponse retVal = ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getInterestAndExchangeGroupNames(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getInterestAndExchangeGroupNamesResponse> CurrencyWebservice.SweaWebService.SweaWebServicePortType.getInterestAndExchangeGroupNamesAsync(CurrencyWebservice.SweaWebService.getInterestAndExchangeGroupNamesRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.getInterestAndExchangeGroupNames(request));
        }
        
        public System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getInterestAndExchangeGroupNamesResponse> getInterestAndExchangeGroupNamesAsync(CurrencyWebservice.SweaWebService.LanguageType languageid) {
            CurrencyWebservice.SweaWebService.getInterestAndExchangeGroupNamesRequest inValue = new CurrencyWebservice.SweaWebService.getInterestAndExchangeGroupNamesRequest();
            inValue.languageid = languageid;
            return ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getInterestAndExchangeGroupNamesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CurrencyWebservice.SweaWebService.getCrossRatesResponse CurrencyWebservice.SweaWebService.SweaWebServicePortType.getCrossRates(CurrencyWebservice.SweaWebService.getCrossRatesRequest request) {
            return base.Channel.getCrossRates(request);
        }
        
        public CurrencyWebservice.SweaWebService.CrossResult getCrossRates(CurrencyWebservice.SweaWebService.CrossRequestParameters crossRequestParameters) {
            CurrencyWebservice.SweaWebService.getCrossRatesRequest inValue = new CurrencyWebservice.SweaWebService.getCrossRatesRequest();
            inValue.crossRequestParameters = crossRequestParameters;
            CurrencyWebservice.SweaWebService.getCrossRatesResponse retVal = ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getCrossRates(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getCrossRatesResponse> CurrencyWebservice.SweaWebService.SweaWebServicePortType.getCrossRatesAsync(CurrencyWebservice.SweaWebService.getCrossRatesRequest request) {
            return base.Channel.getCrossRatesAsync(request);
        }
        
        public System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getCrossRatesResponse> getCrossRatesAsync(CurrencyWebservice.SweaWebService.CrossRequestParameters crossRequestParameters) {
            CurrencyWebservice.SweaWebService.getCrossRatesRequest inValue = new CurrencyWebservice.SweaWebService.getCrossRatesRequest();
            inValue.crossRequestParameters = crossRequestParameters;
            return ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getCrossRatesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CurrencyWebservice.SweaWebService.getAllCrossNamesResponse CurrencyWebservice.SweaWebService.SweaWebServicePortType.getAllCrossNames(CurrencyWebservice.SweaWebService.getAllCrossNamesRequest request) {
            return base.Channel.getAllCrossNames(request);
        }
        
        public CurrencyWebservice.SweaWebService.Series[] getAllCrossNames(CurrencyWebservice.SweaWebService.LanguageType languageid) {
            CurrencyWebservice.SweaWebService.getAllCrossNamesRequest inValue = new CurrencyWebservice.SweaWebService.getAllCrossNamesRequest();
            inValue.languageid = languageid;
            CurrencyWebservice.SweaWebService.getAllCrossNamesResponse retVal = ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getAllCrossNames(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getAllCrossNamesResponse> CurrencyWebservice.SweaWebService.SweaWebServicePortType.getAllCrossNamesAsync(CurrencyWebservice.SweaWebService.getAllCrossNamesRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.getAllCrossNames(request));
        }
        
        public System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getAllCrossNamesResponse> getAllCrossNamesAsync(CurrencyWebservice.SweaWebService.LanguageType languageid) {
            CurrencyWebservice.SweaWebService.getAllCrossNamesRequest inValue = new CurrencyWebservice.SweaWebService.getAllCrossNamesRequest();
            inValue.languageid = languageid;
            return ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getAllCrossNamesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CurrencyWebservice.SweaWebService.getCalendarDaysResponse CurrencyWebservice.SweaWebService.SweaWebServicePortType.getCalendarDays(CurrencyWebservice.SweaWebService.getCalendarDaysRequest request) {
            return base.Channel.getCalendarDays(request);
        }
        
        public CurrencyWebservice.SweaWebService.CalendarDay[] getCalendarDays(System.DateTime datefrom, System.DateTime dateto) {
            CurrencyWebservice.SweaWebService.getCalendarDaysRequest inValue = new CurrencyWebservice.SweaWebService.getCalendarDaysRequest();
            inValue.datefrom = datefrom;
            inValue.dateto = dateto;
            CurrencyWebservice.SweaWebService.getCalendarDaysResponse retVal = ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getCalendarDays(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getCalendarDaysResponse> CurrencyWebservice.SweaWebService.SweaWebServicePortType.getCalendarDaysAsync(CurrencyWebservice.SweaWebService.getCalendarDaysRequest request) {
            return base.Channel.getCalendarDaysAsync(request);
        }
        
        public System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getCalendarDaysResponse> getCalendarDaysAsync(System.DateTime datefrom, System.DateTime dateto) {
            CurrencyWebservice.SweaWebService.getCalendarDaysRequest inValue = new CurrencyWebservice.SweaWebService.getCalendarDaysRequest();
            inValue.datefrom = datefrom;
            inValue.dateto = dateto;
            return ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getCalendarDaysAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CurrencyWebservice.SweaWebService.getAnnualAverageExchangeRatesResponse CurrencyWebservice.SweaWebService.SweaWebServicePortType.getAnnualAverageExchangeRates(CurrencyWebservice.SweaWebService.getAnnualAverageExchangeRatesRequest request) {
            return base.Channel.getAnnualAverageExchangeRates(request);
        }
        
        public CurrencyWebservice.SweaWebService.Result getAnnualAverageExchangeRates(int year, int month, CurrencyWebservice.SweaWebService.LanguageType languageid) {
            CurrencyWebservice.SweaWebService.getAnnualAverageExchangeRatesRequest inValue = new CurrencyWebservice.SweaWebService.getAnnualAverageExchangeRatesRequest();
            inValue.year = year;
            inValue.month = month;
            inValue.languageid = languageid;
            CurrencyWebservice.SweaWebService.getAnnualAverageExchangeRatesResponse retVal = ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getAnnualAverageExchangeRates(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getAnnualAverageExchangeRatesResponse> CurrencyWebservice.SweaWebService.SweaWebServicePortType.getAnnualAverageExchangeRatesAsync(CurrencyWebservice.SweaWebService.getAnnualAverageExchangeRatesRequest request) {
            return base.Channel.getAnnualAverageExchangeRatesAsync(request);
        }
        
        public System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getAnnualAverageExchangeRatesResponse> getAnnualAverageExchangeRatesAsync(int year, int month, CurrencyWebservice.SweaWebService.LanguageType languageid) {
            CurrencyWebservice.SweaWebService.getAnnualAverageExchangeRatesRequest inValue = new CurrencyWebservice.SweaWebService.getAnnualAverageExchangeRatesRequest();
            inValue.year = year;
            inValue.month = month;
            inValue.languageid = languageid;
            return ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getAnnualAverageExchangeRatesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CurrencyWebservice.SweaWebService.getInterestAndExchangeRatesResponse CurrencyWebservice.SweaWebService.SweaWebServicePortType.getInterestAndExchangeRates(CurrencyWebservice.SweaWebService.getInterestAndExchangeRatesRequest request) {
            return base.Channel.getInterestAndExchangeRates(request);
        }
        
        public CurrencyWebservice.SweaWebService.Result getInterestAndExchangeRates(CurrencyWebservice.SweaWebService.SearchRequestParameters searchRequestParameters) {
            CurrencyWebservice.SweaWebService.getInterestAndExchangeRatesRequest inValue = new CurrencyWebservice.SweaWebService.getInterestAndExchangeRatesRequest();
            inValue.searchRequestParameters = searchRequestParameters;
            CurrencyWebservice.SweaWebService.getInterestAndExchangeRatesResponse retVal = ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getInterestAndExchangeRates(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getInterestAndExchangeRatesResponse> CurrencyWebservice.SweaWebService.SweaWebServicePortType.getInterestAndExchangeRatesAsync(CurrencyWebservice.SweaWebService.getInterestAndExchangeRatesRequest request) {
            return base.Channel.getInterestAndExchangeRatesAsync(request);
        }
        
        public System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getInterestAndExchangeRatesResponse> getInterestAndExchangeRatesAsync(CurrencyWebservice.SweaWebService.SearchRequestParameters searchRequestParameters) {
            CurrencyWebservice.SweaWebService.getInterestAndExchangeRatesRequest inValue = new CurrencyWebservice.SweaWebService.getInterestAndExchangeRatesRequest();
            inValue.searchRequestParameters = searchRequestParameters;
            return ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getInterestAndExchangeRatesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CurrencyWebservice.SweaWebService.getLatestInterestAndExchangeRatesResponse CurrencyWebservice.SweaWebService.SweaWebServicePortType.getLatestInterestAndExchangeRates(CurrencyWebservice.SweaWebService.getLatestInterestAndExchangeRatesRequest request) {
            return base.Channel.getLatestInterestAndExchangeRates(request);
        }
        
        public CurrencyWebservice.SweaWebService.Result getLatestInterestAndExchangeRates(CurrencyWebservice.SweaWebService.LanguageType languageid, string[] seriesid) {
            CurrencyWebservice.SweaWebService.getLatestInterestAndExchangeRatesRequest inValue = new CurrencyWebservice.SweaWebService.getLatestInterestAndExchangeRatesRequest();
            inValue.languageid = languageid;
            inValue.seriesid = seriesid;
            CurrencyWebservice.SweaWebService.getLatestInterestAndExchangeRatesResponse retVal = ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getLatestInterestAndExchangeRates(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getLatestInterestAndExchangeRatesResponse> CurrencyWebservice.SweaWebService.SweaWebServicePortType.getLatestInterestAndExchangeRatesAsync(CurrencyWebservice.SweaWebService.getLatestInterestAndExchangeRatesRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.getLatestInterestAndExchangeRates(request));
        }
        
        public System.Threading.Tasks.Task<CurrencyWebservice.SweaWebService.getLatestInterestAndExchangeRatesResponse> getLatestInterestAndExchangeRatesAsync(CurrencyWebservice.SweaWebService.LanguageType languageid, string[] seriesid) {
            CurrencyWebservice.SweaWebService.getLatestInterestAndExchangeRatesRequest inValue = new CurrencyWebservice.SweaWebService.getLatestInterestAndExchangeRatesRequest();
            inValue.languageid = languageid;
            inValue.seriesid = seriesid;
            return ((CurrencyWebservice.SweaWebService.SweaWebServicePortType)(this)).getLatestInterestAndExchangeRatesAsync(inValue);
        }
    }
}
