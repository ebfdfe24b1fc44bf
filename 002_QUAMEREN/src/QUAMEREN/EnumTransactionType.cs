/*
 * Maps a TransactionType value to the label text used for it: "Header", "transaction" or "Comma
 * separated payment".
 */
namespace QUAMEREN
{
    internal class EnumTransactionType
    {
        internal static string Main(TransactionType type)
        {

            string result = "";

            switch (type)
            {
                case TransactionType.Header:
                    result = "Header";
                    break;
                case TransactionType.Payment:
                    result = "transaction";
                    break;
                case TransactionType.CommaSeparated:
                    result = "Comma separated payment";
                    break;
            }
            // A value with no matching case leaves result as the empty string.
            return result;
        }
    }
}
