namespace QUAMEREN.Models.Enum
{
    /// <summary>
    /// The kind of record a BankExportData holds.
    /// </summary>
    public enum RecordType
    {
        AccStmnt,
        CREMUL,
        DEBMUL,
        FIKGIK,
        Status
    }
}
