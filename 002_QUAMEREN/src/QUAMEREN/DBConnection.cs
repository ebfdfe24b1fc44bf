/*
 * Writes error records and transaction-log records to the SQL Server database named by the
 * "CBICDB" connection string, and does nothing when that string is missing or empty. Errors go in
 * through a parameterized insert. Transaction-log rows are built as text:
 * GenerateColumnValuesForTransactionLog appends one quoted "(...)," tuple per payment, reading
 * node fields through GetColumnValues. ExecuteTransactionFromString then splits the accumulated
 * tuples into batches with SplitBy and puts InsertIntoString in front of each batch. All batches
 * run inside a single SQL transaction.
 */
using System;
using System.Xml;
using System.Configuration;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace QUAMEREN
{
    public class DBConnection
    {
        /// <summary>
        /// To be used for returning only ConnectionString
        /// </summary>
        internal static string connectionStringOnly()
        {
            // The null-conditional yields null rather than throwing when no "CBICDB" entry exists;
            // callers treat null and empty alike as no database.
            return ConfigurationManager.ConnectionStrings["CBICDB"]?.ConnectionString;
        }

        /// <summary>
        /// To be used for inserting Error Logs
        /// </summary>
        internal static void ExecuteErrorQueries(string channel, Exception excep, string paymentMethod,
            string paymentMethodCode, string placeOfOccurrence, string kanal, string kanal2,string messageId)
        {
            try
            {
                string conn = connectionStringOnly();

                if (string.IsNullOrEmpty(conn))
                    return;

                using (SqlConnection con = new SqlConnection(conn))
                {
                con.Open();

                SqlDataAdapter sda = new SqlDataAdapter();
                string queryString = "";

                // Values are bound as parameters, so quotes inside an exception text cannot break
                // the statement.
                queryString = "INSERT INTO ErrorLog (TIME_OF_ERROR,BANKCENTRAL,EXCEPTION_MESSAGE," +
                              "PLACE_OF_OCCURRENCE,METODE,Payment_methode_code,KANAL,KANAL2,MESSAGE_ID) VALUES " +
                              "(@timeOfError,@channel,@exceptionMessage,@placeOfOccurrence,@paymentMethod," +
                              "@paymentMethodCode,@kanal,@kanal2,@messageId)";

                SqlCommand sqlComm = new SqlCommand(queryString, con);

                sda.InsertCommand = new SqlCommand(queryString, con);
                // The time is the local clock, sent as text with two fractional-second digits, for
                // example "2024-01-05 13:07:09.42".
                sda.InsertCommand.Parameters.AddWithValue("@timeOfError", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ff"));
                sda.InsertCommand.Parameters.AddWithValue("@channel", channel ?? "");
                // ToString on the exception includes its type, message and stack trace, not only
                // the message.
                sda.InsertCommand.Parameters.AddWithValue("@exceptionMessage", excep?.ToString() ?? "");
                sda.InsertCommand.Parameters.AddWithValue("@placeOfOccurrence", placeOfOccurrence ?? "");
                sda.InsertCommand.Parameters.AddWithValue("@paymentMethod", paymentMethod ?? "");
                sda.InsertCommand.Parameters.AddWithValue("@paymentMethodCode", paymentMethodCode ?? "");
                sda.InsertCommand.Parameters.AddWithValue("@kanal", kanal ?? "");
                sda.InsertCommand.Parameters.AddWithValue("@kanal2", kanal2 ?? "");
                sda.InsertCommand.Parameters.AddWithValue("@messageId", messageId ?? "");
                sda.InsertCommand.ExecuteNonQuery();

                sqlComm.Dispose();
                con.Close();
                }

            }
            catch (Exception excep2)
            {
                throw excep2;
            }
        }

        /// <summary>
        /// To be used for generating column values in each payment/receipt 
        /// </summary>
        internal static string GenerateColumnValuesForTransactionLog(string insertStatement, string message_id,
            string transaction_type, string channel, string startTime, string endTime, XmlNode _objCurrNode)
        {
            string payment_method = "";
            string kanal = "";
            string kanal2 = "";
            string PmtMhtCode = "";

            // Header rows skip the node lookup, so their method, channel and code columns stay
            // empty strings.
            if (transaction_type != EnumTransactionType.Main(TransactionType.Header))
            {
                // Both branches do the same lookup and differ only in the error text passed to
                // CustomExceptionHandler. A failure, such as a null node, is handed to that
                // handler and the row is still appended with the defaults.
                if (transaction_type == EnumTransactionType.Main(TransactionType.CommaSeparated))
                {
                    try
                    {
                        GetColumnValues(ref payment_method, ref kanal,
                            ref kanal2, ref PmtMhtCode, _objCurrNode);
                    }
                    catch (Exception Excep)
                    {
                        CustomExceptionHandler.ExceptionHandlerError(
                            "Error Occured while building Column Values for a Comma Separated file", Excep, channel);
                    }
                }
                else
                {
                    try
                    {
                        GetColumnValues(ref payment_method, ref kanal,
                            ref kanal2, ref PmtMhtCode, _objCurrNode);
                    }
                    catch (Exception Excep)
                    {
                        CustomExceptionHandler.ExceptionHandlerError(
                            "Error Occured while building column values for iso20022 file", Excep, channel);
                    }
                }
            }

            // Each value is quoted and escaped, and the tuple ends with a comma so the next row
            // can be appended directly. A null value concatenates as an empty string, giving ''.
            insertStatement = insertStatement + "('" + SqlLiteral(message_id) + "','" + SqlLiteral(payment_method) + "','" +
                              SqlLiteral(PmtMhtCode) + "','" +
                              SqlLiteral(transaction_type) + "','" + SqlLiteral(channel) + "','" + SqlLiteral(kanal) + "','" +
                              SqlLiteral(kanal2) + "','" + SqlLiteral(startTime) + "','" + SqlLiteral(endTime) + "'),";

            return insertStatement;
        }

        /// <summary>
        /// To be used for escaping single quotes in a value placed inside a SQL string literal
        /// </summary>
        private static string SqlLiteral(string value)
        {
            // Doubles each single quote, so O'Neil becomes O''Neil inside the literal; null passes
            // through as null.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// To be used for fetching column values for each payment/receipt in each ISO Transaction
        /// </summary>
        internal static void GetColumnValues(ref string payment_method, ref string kanal,
            ref string kanal2, ref string PmtMhtCode, XmlNode _objCurrNode)
        {
            // A missing or empty Betalingsmetode element becomes "No payment method available",
            // while the other three fields fall back to an empty string.
            payment_method = _objCurrNode.SelectSingleNode("Betalingsmetode") != null && 
            _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText != "" 
            ? _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText 
            : "No payment method available";

            kanal = _objCurrNode.SelectSingleNode("Kanal") != null && _objCurrNode.SelectSingleNode("Kanal").InnerText != "" 
                ? _objCurrNode.SelectSingleNode("Kanal").InnerText : "";
            kanal2 = _objCurrNode.SelectSingleNode("Kanal2") != null && 
            _objCurrNode.SelectSingleNode("Kanal2").InnerText != "" ? _objCurrNode.SelectSingleNode("Kanal2").InnerText : "";

            PmtMhtCode = _objCurrNode.SelectSingleNode("Betmetodekode") != null 
                            && _objCurrNode.SelectSingleNode("Betmetodekode").InnerText != "" 
                ? _objCurrNode.SelectSingleNode("Betmetodekode").InnerText : "";
        }

        /// <summary>
        /// To be used for forming the main part of the insert statement into TransactionLog
        /// </summary>
        internal static String InsertIntoString()
        {
            // The column order here must match the value order written by
            // GenerateColumnValuesForTransactionLog.
            string insertStat = "INSERT INTO TransactionLog (MESSAGE_ID, METODE, Payment_methode_code, " +
                                "TRANSACTION_TYPE, BANKCENTRAL, KANAL, KANAL2, START_TIME,END_TIME) VALUES ";

            return insertStat;
        }

        /// <summary>
        /// To be used for executing query string for insert statement of TransactionLog
        /// </summary>
        internal static void ExecuteTransactionFromString(string insertTransactions)
        {
            // The input must hold only row tuples without this prefix, because the prefix is added
            // to every batch below.
            string conn = connectionStringOnly();

            if (string.IsNullOrEmpty(conn))
                return;

            SqlConnection sqlConnection = new SqlConnection(conn);
            sqlConnection.Open();
            SqlCommand sqlCommand = sqlConnection.CreateCommand();
            // Every batch shares this transaction, so a failure in any batch rolls back all
            // batches already sent.
            SqlTransaction sqlTransaction = sqlConnection.BeginTransaction("TransactionsList");

            sqlCommand.Connection = sqlConnection;
            sqlCommand.Transaction = sqlTransaction;

            // Drops the trailing comma left by the last appended tuple. An empty string cannot be
            // passed, because Remove would be given index -1.
            insertTransactions = insertTransactions.Remove(insertTransactions.Length - 1);

            // SQL Server accepts at most 1000 rows in one VALUES list, so each INSERT carries up
            // to 999 tuples.
            int maxPossib = 999;

            try
            {
                foreach (var item in SplitBy(insertTransactions, ')', maxPossib))
                {
                    // Every batch after the first starts with the comma that followed the previous
                    // batch's last ')', and TrimStart removes it.
                    string query = QUAMEREN.DBConnection.InsertIntoString() + item.TrimStart(',');

                    sqlCommand.CommandText = query;
                    sqlCommand.ExecuteNonQuery();
                }

                sqlTransaction.Commit();
            }
            catch (Exception)
            {
                try
                {
                    sqlTransaction.Rollback();
                }
                catch (Exception exception2)
                {
                    throw exception2;
                }
            }
            finally
            {
                // The connection is closed and disposed only if it is still open.
                if (sqlConnection.State == ConnectionState.Open)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                    sqlConnection = null;
                }
            }
        }

        /// <summary>
        /// To be used for splitting the query string according to certain rule 
        /// </summary>
        internal static IEnumerable<string> SplitBy(string input, char separator, int n)
        {
            // end marks where the current chunk starts, and curr scans ahead counting separators.
            int end = 0; 
            int curr = 0;
            while (curr < input.Length)
            {
                int cnt = 0;
                // A chunk ends just after the n-th separator or at the end of the input. For
                // "(a),(b),(c)" with n = 2, it yields "(a),(b)" and then ",(c)"; an empty input
                // yields nothing.
                while (curr < input.Length && cnt < n)
                    if (input[curr++] == separator)
                        cnt++; 
                yield return input.Substring(end, curr - end);
                end = curr;
            }
        }
    }
}
