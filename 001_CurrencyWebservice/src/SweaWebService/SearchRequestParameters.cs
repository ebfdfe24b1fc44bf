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
    [XmlType(Namespace = "http://swea.riksbank.se/xsd")]
    public partial class SearchRequestParameters : object, System.ComponentModel.INotifyPropertyChanged
    {

        private AggregateMethodType aggregateMethodField;

        private System.DateTime datefromField;

        private System.DateTime datetoField;

        private LanguageType languageidField;

        private bool minField;

        private bool avgField;

        private bool maxField;

        private bool ultimoField;

        private SearchGroupSeries[] searchGroupSeriesField;

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 0)]
        public AggregateMethodType aggregateMethod
        {
            get
            {
                return this.aggregateMethodField;
            }
            set
            {
                this.aggregateMethodField = value;
                this.RaisePropertyChanged("aggregateMethod");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date", Order = 1)]
        public System.DateTime datefrom
        {
            get
            {
                return this.datefromField;
            }
            set
            {
                this.datefromField = value;
                this.RaisePropertyChanged("datefrom");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date", Order = 2)]
        public System.DateTime dateto
        {
            get
            {
                return this.datetoField;
            }
            set
            {
                this.datetoField = value;
                this.RaisePropertyChanged("dateto");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 3)]
        public LanguageType languageid
        {
            get
            {
                return this.languageidField;
            }
            set
            {
                this.languageidField = value;
                this.RaisePropertyChanged("languageid");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 4)]
        public bool min
        {
            get
            {
                return this.minField;
            }
            set
            {
                this.minField = value;
                this.RaisePropertyChanged("min");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 5)]
        public bool avg
        {
            get
            {
                return this.avgField;
            }
            set
            {
                this.avgField = value;
                this.RaisePropertyChanged("avg");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 6)]
        public bool max
        {
            get
            {
                return this.maxField;
            }
            set
            {
                this.maxField = value;
                this.RaisePropertyChanged("max");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 7)]
        public bool ultimo
        {
            get
            {
                return this.ultimoField;
            }
            set
            {
                this.ultimoField = value;
                this.RaisePropertyChanged("ultimo");
            }
        }

        /// <remarks/>
        [XmlElement("searchGroupSeries", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 8)]
        public SearchGroupSeries[] searchGroupSeries
        {
            get
            {
                return this.searchGroupSeriesField;
            }
            set
            {
                this.searchGroupSeriesField = value;
                this.RaisePropertyChanged("searchGroupSeries");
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
    public partial class SearchGroupSeries : object, System.ComponentModel.INotifyPropertyChanged
    {

        private string groupidField;

        private string seriesidField;

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 0)]
        public string groupid
        {
            get
            {
                return this.groupidField;
            }
            set
            {
                this.groupidField = value;
                this.RaisePropertyChanged("groupid");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 1)]
        public string seriesid
        {
            get
            {
                return this.seriesidField;
            }
            set
            {
                this.seriesidField = value;
                this.RaisePropertyChanged("seriesid");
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
    public partial class CalendarDay : object, System.ComponentModel.INotifyPropertyChanged
    {

        private string bankdayField;

        private System.Nullable<System.DateTime> caldateField;

        private string weekField;

        private int weekyearField;

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 0)]
        public string bankday
        {
            get
            {
                return this.bankdayField;
            }
            set
            {
                this.bankdayField = value;
                this.RaisePropertyChanged("bankday");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date", IsNullable = true, Order = 1)]
        public System.Nullable<System.DateTime> caldate
        {
            get
            {
                return this.caldateField;
            }
            set
            {
                this.caldateField = value;
                this.RaisePropertyChanged("caldate");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 2)]
        public string week
        {
            get
            {
                return this.weekField;
            }
            set
            {
                this.weekField = value;
                this.RaisePropertyChanged("week");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 3)]
        public int weekyear
        {
            get
            {
                return this.weekyearField;
            }
            set
            {
                this.weekyearField = value;
                this.RaisePropertyChanged("weekyear");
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
    public partial class Series : object, System.ComponentModel.INotifyPropertyChanged
    {

        private System.Nullable<System.DateTime> datefromField;

        private bool datefromFieldSpecified;

        private System.Nullable<System.DateTime> datetoField;

        private bool datetoFieldSpecified;

        private string seriesdescriptionField;

        private string seriesidField;

        private string seriesnameField;

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date", IsNullable = true, Order = 0)]
        public System.Nullable<System.DateTime> datefrom
        {
            get
            {
                return this.datefromField;
            }
            set
            {
                this.datefromField = value;
                this.RaisePropertyChanged("datefrom");
            }
        }

        /// <remarks/>
        [XmlIgnore()]
        public bool datefromSpecified
        {
            get
            {
                return this.datefromFieldSpecified;
            }
            set
            {
                this.datefromFieldSpecified = value;
                this.RaisePropertyChanged("datefromSpecified");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date", IsNullable = true, Order = 1)]
        public System.Nullable<System.DateTime> dateto
        {
            get
            {
                return this.datetoField;
            }
            set
            {
                this.datetoField = value;
                this.RaisePropertyChanged("dateto");
            }
        }

        /// <remarks/>
        [XmlIgnore()]
        public bool datetoSpecified
        {
            get
            {
                return this.datetoFieldSpecified;
            }
            set
            {
                this.datetoFieldSpecified = value;
                this.RaisePropertyChanged("datetoSpecified");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 2)]
        public string seriesdescription
        {
            get
            {
                return this.seriesdescriptionField;
            }
            set
            {
                this.seriesdescriptionField = value;
                this.RaisePropertyChanged("seriesdescription");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 3)]
        public string seriesid
        {
            get
            {
                return this.seriesidField;
            }
            set
            {
                this.seriesidField = value;
                this.RaisePropertyChanged("seriesid");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 4)]
        public string seriesname
        {
            get
            {
                return this.seriesnameField;
            }
            set
            {
                this.seriesnameField = value;
                this.RaisePropertyChanged("seriesname");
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
    public partial class CrossResultSeries : object, System.ComponentModel.INotifyPropertyChanged
    {

        private string seriesid1Field;

        private string seriesid2Field;

        private string seriesnameField;

        private ResultRow[] resultrowsField;

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 0)]
        public string seriesid1
        {
            get
            {
                return this.seriesid1Field;
            }
            set
            {
                this.seriesid1Field = value;
                this.RaisePropertyChanged("seriesid1");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 1)]
        public string seriesid2
        {
            get
            {
                return this.seriesid2Field;
            }
            set
            {
                this.seriesid2Field = value;
                this.RaisePropertyChanged("seriesid2");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 2)]
        public string seriesname
        {
            get
            {
                return this.seriesnameField;
            }
            set
            {
                this.seriesnameField = value;
                this.RaisePropertyChanged("seriesname");
            }
        }

        /// <remarks/>
        [XmlElement("resultrows", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 3)]
        public ResultRow[] resultrows
        {
            get
            {
                return this.resultrowsField;
            }
            set
            {
                this.resultrowsField = value;
                this.RaisePropertyChanged("resultrows");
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
    public partial class GroupSeries : object, System.ComponentModel.INotifyPropertyChanged
    {

        private string seriesidField;

        private string shortdescriptionField;

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 0)]
        public string seriesid
        {
            get
            {
                return this.seriesidField;
            }
            set
            {
                this.seriesidField = value;
                this.RaisePropertyChanged("seriesid");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 1)]
        public string shortdescription
        {
            get
            {
                return this.shortdescriptionField;
            }
            set
            {
                this.shortdescriptionField = value;
                this.RaisePropertyChanged("shortdescription");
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
    public partial class Group : object, System.ComponentModel.INotifyPropertyChanged
    {

        private string groupdescriptionField;

        private string groupidField;

        private string groupnameField;

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 0)]
        public string groupdescription
        {
            get
            {
                return this.groupdescriptionField;
            }
            set
            {
                this.groupdescriptionField = value;
                this.RaisePropertyChanged("groupdescription");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 1)]
        public string groupid
        {
            get
            {
                return this.groupidField;
            }
            set
            {
                this.groupidField = value;
                this.RaisePropertyChanged("groupid");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 2)]
        public string groupname
        {
            get
            {
                return this.groupnameField;
            }
            set
            {
                this.groupnameField = value;
                this.RaisePropertyChanged("groupname");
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
    public partial class Result : object, System.ComponentModel.INotifyPropertyChanged
    {

        private ResultGroup[] groupsField;

        /// <remarks/>
        [XmlElement("groups", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 0)]
        public ResultGroup[] groups
        {
            get
            {
                return this.groupsField;
            }
            set
            {
                this.groupsField = value;
                this.RaisePropertyChanged("groups");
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
    public partial class ResultGroup : object, System.ComponentModel.INotifyPropertyChanged
    {

        private ResultSeries[] seriesField;

        /// <remarks/>
        [XmlElement("series", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 0)]
        public ResultSeries[] series
        {
            get
            {
                return this.seriesField;
            }
            set
            {
                this.seriesField = value;
                this.RaisePropertyChanged("series");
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
    public partial class ResultSeries : object, System.ComponentModel.INotifyPropertyChanged
    {

        private string seriesidField;

        private System.Nullable<double> unitField;

        private ResultRow[] resultrowsField;

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 0)]
        public string seriesid
        {
            get
            {
                return this.seriesidField;
            }
            set
            {
                this.seriesidField = value;
                this.RaisePropertyChanged("seriesid");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 1)]
        public System.Nullable<double> unit
        {
            get
            {
                return this.unitField;
            }
            set
            {
                this.unitField = value;
                this.RaisePropertyChanged("unit");
            }
        }

        /// <remarks/>
        [XmlElement("resultrows", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 2)]
        public ResultRow[] resultrows
        {
            get
            {
                return this.resultrowsField;
            }
            set
            {
                this.resultrowsField = value;
                this.RaisePropertyChanged("resultrows");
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
    public partial class ResultRow : object, System.ComponentModel.INotifyPropertyChanged
    {

        private System.Nullable<System.DateTime> dateField;

        private System.Nullable<double> valueField;

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date", IsNullable = true, Order = 0)]
        public System.Nullable<System.DateTime> date
        {
            get
            {
                return this.dateField;
            }
            set
            {
                this.dateField = value;
                this.RaisePropertyChanged("date");
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 1)]
        public System.Nullable<double> value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
                this.RaisePropertyChanged("value");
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
    public partial class CrossResult
    {
    }

    /// <remarks/>
    [GeneratedCode("System.Xml", "4.8.3761.0")]
    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://swea.riksbank.se/xsd")]
    public partial class CrossRequestParameters
    {
    }
}
