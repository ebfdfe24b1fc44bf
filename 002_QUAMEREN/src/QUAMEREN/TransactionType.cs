namespace QUAMEREN
{
    /// <summary>
    /// The kind of row written to the transaction log (see EnumTransactionType).
    /// </summary>
    public enum TransactionType
    {
        Header,
        Payment,
        CommaSeparated
    }
}
