namespace QUAMEREN.Models
{
    using System.Xml.Serialization;
    using QUAMEREN.Models.Enum;

    /// <summary>
    /// This class represents one text line attached to a BankExportData. Its Text is limited to 250
    /// characters.
    /// </summary>
    public class BankExportDataText
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BankExportDataText ()
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="original">
        /// The original <see cref="BankExportDataText"/> to copy.
        /// </param>
        public BankExportDataText (BankExportDataText original)
        {
            // The copy keeps EntryNo, LineNo and Type as they are.
            EntryNo = original.EntryNo;
            LineNo = original.LineNo;
            Type = original.Type;
            // The setter reads Length, so a null Text must become an empty string here to avoid a
            // throw.
            Text = original.Text ?? string.Empty;
        }

        /// <summary>
        /// Gets or sets the entry no.
        /// </summary>
        [XmlElement (ElementName = "Entry_No.", Namespace = "")]
        public int EntryNo { get; set; }

        /// <summary>
        /// Gets or sets the line no
        /// </summary>
        [XmlElement (ElementName = "Line_No.", Namespace = "")]
        public int LineNo { get; set; }

        /// <summary>
        /// Gets or sets the text
        /// </summary>
        [XmlElement (ElementName = "Text", Namespace = "")]
        public string Text
        {
            // Returns null until Text is set, because the parameterless constructor does not
            // initialize it.
            get { return text; }
            set
            {
                // The setter keeps at most 250 characters. For example, a 300-character line keeps
                // its first 250. Null throws.
                if (value.Length > 250)
                    value = value.Substring (0, 250);
                text = value;
            }
        }

        /// <summary>
        /// Gets or sets the type
        /// </summary>
        [XmlElement (ElementName = "Type", Namespace = "")]
        public BankExportDataTextType Type { get; set; }

        /// <summary>
        /// This field stays null until Text is assigned.
        /// </summary>
        private string text;
    }
}
