namespace QUAMEREN.Models.Enum
{
    /// <summary>
    /// The kind of text a BankExportDataText line holds.
    /// </summary>
    public enum BankExportDataTextType
    {
        Address,
        Message,
        Notification
    }
}
