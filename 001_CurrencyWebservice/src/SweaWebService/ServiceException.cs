using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace CurrencyWebservice.SweaWebService
{

    /// <remarks/>
    [GeneratedCode("System.Xml", "4.8.3761.0")]
    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://swea.riksbank.se/xsd")]
    public partial class ServiceException : object, System.ComponentModel.INotifyPropertyChanged
    {

        private ServiceExceptionType serviceException1Field;

        /// <remarks/>
        [XmlElement("ServiceException", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 0)]
        public ServiceExceptionType ServiceException1
        {
            get
            {
                return this.serviceException1Field;
            }
            set
            {
                this.serviceException1Field = value;
                this.RaisePropertyChanged("ServiceException1");
            }
        }

        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("System.Xml", "4.8.3761.0")]
    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://swea.riksbank.se/xsd")]
    [XmlInclude(typeof(ServiceExceptionType))]
    public partial class Exception : object, System.ComponentModel.INotifyPropertyChanged
    {

        private object exception1Field;

        /// <remarks/>
        [XmlElement("Exception", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 0)]
        public object Exception1
        {
            get
            {
                return this.exception1Field;
            }
            set
            {
                this.exception1Field = value;
                this.RaisePropertyChanged("Exception1");
            }
        }

        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("System.Xml", "4.8.3761.0")]
    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://swea.riksbank.se/xsd")]
    public partial class ServiceExceptionType : Exception
    {

        public ServiceExceptionType()
        {
        }
    }
}
