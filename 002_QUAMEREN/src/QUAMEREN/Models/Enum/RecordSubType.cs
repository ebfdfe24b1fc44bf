namespace QUAMEREN.Models.Enum
{
    /// <summary>
    /// The place of a BankExportData record within its file.
    /// </summary>
    public enum RecordSubType
    {
        Header,
        Line,
        Summary
    }
}
