using CurrencyWebservice.Models.Enum;
using CurrencyWebservice.SweaWebService;
using SECurrencyWebservice.Common;
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml;

namespace CurrencyWebservice
{
    public interface ICurrencyService
    {
        Task<XmlDocument> GetExchangeRatesAsync();
        XmlDocument GetExchangeRates();
    }
}

namespace CurrencyWebservice.Models.Enum
{
    public enum DirectionEnum
    {
        From = 1,
        To
    }
}

namespace CurrencyWebservice.SweaWebService
{
    using System.CodeDom.Compiler;

    [GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://swea.riksbank.se/xsd")]
    public enum AggregateMethodType
    {
        D,
        W,
        M,
        Q,
        Y
    }

    [GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://swea.riksbank.se/xsd")]
    public enum LanguageType
    {
        en,

        sv,
    }

    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://swea.riksbank.se/ws", ConfigurationName = "SweaWebService.SweaWebServicePortType")]
    public interface SweaWebServicePortType
    {

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getInterestAndExchangeNames", ReplyAction = "urn:getInterestAndExchangeNamesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceException), Action = "urn:getInterestAndExchangeNamesServiceException", Name = "ServiceException", Namespace = "http://swea.riksbank.se/xsd")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SearchRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CalendarDay))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Series))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Result))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Group))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Exception))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        getInterestAndExchangeNamesResponse getInterestAndExchangeNames(getInterestAndExchangeNamesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getInterestAndExchangeNames", ReplyAction = "urn:getInterestAndExchangeNamesResponse")]
        System.Threading.Tasks.Task<getInterestAndExchangeNamesResponse> getInterestAndExchangeNamesAsync(getInterestAndExchangeNamesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getMonthlyAverageExchangeRates", ReplyAction = "urn:getMonthlyAverageExchangeRatesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceException), Action = "urn:getMonthlyAverageExchangeRatesServiceException", Name = "ServiceException", Namespace = "http://swea.riksbank.se/xsd")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SearchRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CalendarDay))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Series))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Result))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Group))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Exception))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        getMonthlyAverageExchangeRatesResponse getMonthlyAverageExchangeRates(getMonthlyAverageExchangeRatesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getMonthlyAverageExchangeRates", ReplyAction = "urn:getMonthlyAverageExchangeRatesResponse")]
        System.Threading.Tasks.Task<getMonthlyAverageExchangeRatesResponse> getMonthlyAverageExchangeRatesAsync(getMonthlyAverageExchangeRatesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getInterestAndExchangeGroupNames", ReplyAction = "urn:getInterestAndExchangeGroupNamesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceException), Action = "urn:getInterestAndExchangeGroupNamesServiceException", Name = "ServiceException", Namespace = "http://swea.riksbank.se/xsd")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SearchRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CalendarDay))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Series))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Result))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Group))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Exception))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        getInterestAndExchangeGroupNamesResponse getInterestAndExchangeGroupNames(getInterestAndExchangeGroupNamesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getInterestAndExchangeGroupNames", ReplyAction = "urn:getInterestAndExchangeGroupNamesResponse")]
        System.Threading.Tasks.Task<getInterestAndExchangeGroupNamesResponse> getInterestAndExchangeGroupNamesAsync(getInterestAndExchangeGroupNamesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getCrossRates", ReplyAction = "urn:getCrossRatesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceException), Action = "urn:getCrossRatesServiceException", Name = "ServiceException", Namespace = "http://swea.riksbank.se/xsd")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SearchRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CalendarDay))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Series))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Result))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Group))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Exception))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        getCrossRatesResponse getCrossRates(getCrossRatesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getCrossRates", ReplyAction = "urn:getCrossRatesResponse")]
        System.Threading.Tasks.Task<getCrossRatesResponse> getCrossRatesAsync(getCrossRatesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getAllCrossNames", ReplyAction = "urn:getAllCrossNamesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceException), Action = "urn:getAllCrossNamesServiceException", Name = "ServiceException", Namespace = "http://swea.riksbank.se/xsd")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SearchRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CalendarDay))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Series))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Result))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Group))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Exception))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        getAllCrossNamesResponse getAllCrossNames(getAllCrossNamesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getAllCrossNames", ReplyAction = "urn:getAllCrossNamesResponse")]
        System.Threading.Tasks.Task<getAllCrossNamesResponse> getAllCrossNamesAsync(getAllCrossNamesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getCalendarDays", ReplyAction = "urn:getCalendarDaysResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceException), Action = "urn:getCalendarDaysServiceException", Name = "ServiceException", Namespace = "http://swea.riksbank.se/xsd")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SearchRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CalendarDay))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Series))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Result))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Group))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Exception))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        getCalendarDaysResponse getCalendarDays(getCalendarDaysRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getCalendarDays", ReplyAction = "urn:getCalendarDaysResponse")]
        System.Threading.Tasks.Task<getCalendarDaysResponse> getCalendarDaysAsync(getCalendarDaysRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getAnnualAverageExchangeRates", ReplyAction = "urn:getAnnualAverageExchangeRatesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceException), Action = "urn:getAnnualAverageExchangeRatesServiceException", Name = "ServiceException", Namespace = "http://swea.riksbank.se/xsd")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SearchRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CalendarDay))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Series))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Result))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Group))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Exception))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        getAnnualAverageExchangeRatesResponse getAnnualAverageExchangeRates(getAnnualAverageExchangeRatesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getAnnualAverageExchangeRates", ReplyAction = "urn:getAnnualAverageExchangeRatesResponse")]
        System.Threading.Tasks.Task<getAnnualAverageExchangeRatesResponse> getAnnualAverageExchangeRatesAsync(getAnnualAverageExchangeRatesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getInterestAndExchangeRates", ReplyAction = "urn:getInterestAndExchangeRatesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceException), Action = "urn:getInterestAndExchangeRatesServiceException", Name = "ServiceException", Namespace = "http://swea.riksbank.se/xsd")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SearchRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CalendarDay))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Series))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Result))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Group))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Exception))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        getInterestAndExchangeRatesResponse getInterestAndExchangeRates(getInterestAndExchangeRatesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getInterestAndExchangeRates", ReplyAction = "urn:getInterestAndExchangeRatesResponse")]
        System.Threading.Tasks.Task<getInterestAndExchangeRatesResponse> getInterestAndExchangeRatesAsync(getInterestAndExchangeRatesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getLatestInterestAndExchangeRates", ReplyAction = "urn:getLatestInterestAndExchangeRatesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceException), Action = "urn:getLatestInterestAndExchangeRatesServiceException", Name = "ServiceException", Namespace = "http://swea.riksbank.se/xsd")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SearchRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CalendarDay))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Series))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Result))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Group))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CrossRequestParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Exception))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        getLatestInterestAndExchangeRatesResponse getLatestInterestAndExchangeRates(getLatestInterestAndExchangeRatesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "urn:getLatestInterestAndExchangeRates", ReplyAction = "urn:getLatestInterestAndExchangeRatesResponse")]
        System.Threading.Tasks.Task<getLatestInterestAndExchangeRatesResponse> getLatestInterestAndExchangeRatesAsync(getLatestInterestAndExchangeRatesRequest request);
    }
}
