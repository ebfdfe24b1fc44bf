namespace QUAMEREN.Models
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using QUAMEREN.Models.Enum;

    /// <summary>
    /// Class representing one single entry in the Dalrodex xml file.
    /// </summary>
    public class BankExportData
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="createEntries">If <c>true</c> a list containing entries should be created.</param>
        public BankExportData (bool createEntries)
        {
            // The text list always exists after this constructor, so callers can add lines without
            // a null check. Entries is created only on request. When it stays null, XmlSerializer
            // writes no Entries element at all, rather than an empty one.
            BankExportTexts = new List<BankExportDataText> ();

            // Pass true only for an entry that will carry child entries. Leaf entries leave
            // Entries null, so a child never serializes its own empty Entries wrapper.
            if (createEntries)
            {
                Entries = new List<BankExportData> ();
            }
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="original">The original <see cref="BankExportData"/> to copy.</param>
        public BankExportData (BankExportData original)
        {
            // This is a field-by-field copy of the scalar values. Every string setter reads
            // value.Length, so a null string would throw there. Each string is therefore coalesced
            // to an empty string before assignment.
            EntryNo = original.EntryNo;
            RecordType = original.RecordType;
            // Values already stored went through the setters' truncation, so copying them cannot
            // exceed the limits again.
            BankBookkeepingBranchCode = original.BankBookkeepingBranchCode ?? string.Empty;
            UPRNo = original.UPRNo;
            BankBranchNo = original.BankBranchNo ?? string.Empty;
            BankAccountNo = original.BankAccountNo ?? string.Empty;
            ImportedToCompany = original.ImportedToCompany ?? string.Empty;
            RecordSubType = original.RecordSubType;
            OriginatingMessageId = original.OriginatingMessageId ?? string.Empty;
            MessageId = original.MessageId ?? string.Empty;
            // Text is a bool, so it is copied directly with no null coalescing.
            Text = original.Text;
            FileReference = original.FileReference ?? string.Empty;
            StatusCode = original.StatusCode ?? string.Empty;
            ErrorCode = original.ErrorCode ?? string.Empty;
            // DateTime and decimal are value types, so these assignments need no null handling.
            LastMonitoringDay = original.LastMonitoringDay;
            AccountStatementNoBank = original.AccountStatementNoBank ?? string.Empty;
            Bank = original.Bank ?? string.Empty;
            CreatedDate = original.CreatedDate;
            StartingBalance = original.StartingBalance;
            EndingBalance = original.EndingBalance;
            LineNo = original.LineNo ?? string.Empty;
            PostingType = original.PostingType ?? string.Empty;
            PostingDate = original.PostingDate;
            ValueDate = original.ValueDate;
            OriginalCurrencyCode = original.OriginalCurrencyCode ?? string.Empty;
            CurrencyExchangeRate = original.CurrencyExchangeRate;
            Amount = original.Amount;
            PostingDescription = original.PostingDescription ?? string.Empty;
            OwnReference = original.OwnReference ?? string.Empty;
            SenderReference = original.SenderReference ?? string.Empty;
            BankReference = original.BankReference ?? string.Empty;
            Balance = original.Balance;
            AccountName = original.AccountName ?? string.Empty;
            IBANBBAN = original.IBANBBAN ?? string.Empty;
            Reversal = original.Reversal ?? string.Empty;
            PayeeInfoOne = original.PayeeInfoOne ?? string.Empty;
            PayeeInfoTwo = original.PayeeInfoTwo ?? string.Empty;
            PayeeInfoThree = original.PayeeInfoThree ?? string.Empty;
            PayeeInfoFour = original.PayeeInfoFour ?? string.Empty;
            PayeeInfoFive = original.PayeeInfoFive ?? string.Empty;
            CustomerIdentification = original.CustomerIdentification ?? string.Empty;
            RefToPrimaryDocument = original.RefToPrimaryDocument ?? string.Empty;
            ReferenceNumber = original.ReferenceNumber;
            ArchiveReference = original.ArchiveReference ?? string.Empty;
            ReferenceCodeOne = original.ReferenceCodeOne ?? string.Empty;
            ReferenceTextOne = original.ReferenceTextOne ?? string.Empty;
            ReferenceCodeTwo = original.ReferenceCodeTwo ?? string.Empty;
            ReferenceTextTwo = original.ReferenceTextTwo ?? string.Empty;
            ReferenceCodeThree = original.ReferenceCodeThree ?? string.Empty;
            ReferenceTextThree = original.ReferenceTextThree ?? string.Empty;
            ReferenceCodeFour = original.ReferenceCodeFour ?? string.Empty;
            ReferenceTextFour = original.ReferenceTextFour ?? string.Empty;
            ReferenceCodeFive = original.ReferenceCodeFive ?? string.Empty;
            ReferenceTextFive = original.ReferenceTextFive ?? string.Empty;
            ReferenceCodeSix = original.ReferenceCodeSix ?? string.Empty;
            ReferenceTextSix = original.ReferenceTextSix ?? string.Empty;
            BICSWIFT = original.BICSWIFT ?? string.Empty;
            CreditorAccount = original.CreditorAccount ?? string.Empty;
            BankAccStatementLineNo = original.BankAccStatementLineNo;
            OriginalAmount = original.OriginalAmount;
            CurrencyCode = original.CurrencyCode ?? string.Empty;
            JournalTemplateName = original.JournalTemplateName ?? string.Empty;
            JournalBatchName = original.JournalBatchName ?? string.Empty;
            JournalLineNo = original.JournalLineNo;
            TransferredAmount = original.TransferredAmount;
            TransAmtCurrCode = original.TransAmtCurrCode ?? string.Empty;
            FeeAmount = original.FeeAmount;
            DynamicPay = original.DynamicPay;
            FeeAccountNo = original.FeeAccountNo ?? string.Empty;
            FeeType = original.FeeType ?? string.Empty;
            DocumentNo = original.DocumentNo ?? string.Empty;
            BankAccountNoXml = original.BankAccountNoXml ?? string.Empty;
            SumMessageId = original.SumMessageId ?? string.Empty;
            ClosingDate = original.ClosingDate;
            CreditDebitIdentifier = original.CreditDebitIdentifier ?? string.Empty;
            // The copy gets a fresh, empty text list and does not copy the original's text lines.
            // Entries is not assigned, so it stays null on the copy even when the original has
            // children.
            BankExportTexts = new List<BankExportDataText> ();
        }

        /// <summary>
        /// This parameterless constructor is for deserialization. It leaves every string backing
        /// field, BankExportTexts and Entries null until a value is read from XML or set.
        /// </summary>
        private BankExportData ()
        {
        }

        /// <summary>
        /// Gets or sets the entry number.
        /// </summary>
        [XmlElement (ElementName = "Entry_No.", Namespace = "")]
        public int EntryNo { get; set; }

        /// <summary>
        /// Gets or sets the record type.
        /// </summary>
        [XmlElement (ElementName = "Record_Type", Namespace = "")]
        public RecordType RecordType { get; set; }

        /// <summary>
        /// Gets or sets the bank bookkeeping branch code.
        /// </summary>
        [XmlElement (ElementName = "Bank_Bookkeeping_Branch_Code", Namespace = "")]
        public string BankBookkeepingBranchCode
        {
            // Returns null when the property was never set, for example after the parameterless
            // constructor.
            get { return bankBookkeepingBranchCode; }
            set
            {
                // Each length-limited setter keeps only the first N characters and never throws
                // for long input. Here N is 10, so "ABCDEFGHIJKL" is stored as "ABCDEFGHIJ". A
                // null value throws NullReferenceException on Length.
                if (value.Length > 10)
                    value = value.Substring (0, 10);
                bankBookkeepingBranchCode = value;
            }
        }

        /// <summary>
        /// Gets or sets the bank account number.
        /// </summary>
        [XmlElement (ElementName = "Bank_Account_No._Xml", Namespace = "")]
        public string BankAccountNoXml
        {
            get { return bankAccountNoXml; }
            set
            {
                // This limit is 30, the same as BankAccountNo, but the two are serialized under
                // different element names.
                if (value.Length > 30)
                    value = value.Substring (0, 30);
                bankAccountNoXml = value;
            }
        }

        /// <summary>
        /// Gets or sets the UPR number.
        /// </summary>
        [XmlElement (ElementName = "UPR-No.", Namespace = "")]
        public int UPRNo { get; set; }

        /// <summary>
        /// Gets or sets the bank branch number.
        /// </summary>
        [XmlElement (ElementName = "Bank_Branch_No.", Namespace = "")]
        public string BankBranchNo
        {
            get { return bankBranchNo; }
            set
            {
                // This setter keeps at most 20 characters. Null throws.
                if (value.Length > 20)
                    value = value.Substring (0, 20);
                bankBranchNo = value;
            }
        }

        /// <summary>
        /// Gets or sets the fee type.
        /// </summary>
        [XmlElement (ElementName = "Fee_Type", Namespace = "")]
        public string FeeType
        {
            get { return feeType; }
            set
            {
                // This setter keeps at most 30 characters. Null throws.
                if (value.Length > 30)
                    value = value.Substring (0, 30);
                feeType = value;
            }
        }

        /// <summary>
        /// Gets or sets the CreditDebit identifier.
        /// </summary>
        [XmlElement (ElementName = "CreditDebit_Identifier", Namespace = "")]
        public string CreditDebitIdentifier
        {
            get { return creditDebitIdentifier; }
            set
            {
                // This setter keeps at most 10 characters. Null throws.
                if (value.Length > 10)
                    value = value.Substring (0, 10);
                creditDebitIdentifier = value;
            }
        }

        /// <summary>
        /// Gets or sets the document number.
        /// </summary>
        [XmlElement (ElementName = "Document_No.", Namespace = "")]
        public string DocumentNo
        {
            get { return documentNo; }
            set
            {
                // This setter keeps at most 30 characters. Null throws.
                if (value.Length > 30)
                    value = value.Substring (0, 30);
                documentNo = value;
            }
        }

        /// <summary>
        /// Gets or sets the bank account number.
        /// </summary>
        [XmlElement (ElementName = "Bank_Account_No.", Namespace = "")]
        public string BankAccountNo
        {
            get { return bankAccountNo; }
            set
            {
                // This setter keeps at most 30 characters, so a 34-character value keeps only its
                // first 30 characters. Null throws.
                if (value.Length > 30)
                    value = value.Substring (0, 30);
                bankAccountNo = value;
            }
        }

        /// <summary>
        /// Gets or sets the fee account number.
        /// </summary>
        [XmlElement (ElementName = "Fee_Account_No.", Namespace = "")]
        public string FeeAccountNo
        {
            get { return feeAccountNo; }
            set
            {
                // This setter keeps at most 30 characters. Null throws.
                if (value.Length > 30)
                    value = value.Substring (0, 30);
                feeAccountNo = value;
            }
        }

        /// <summary>
        /// Gets or sets the imported to company.
        /// </summary>
        [XmlElement (ElementName = "Imported_to_Company", Namespace = "")]
        public string ImportedToCompany
        {
            get { return importedToCompany; }
            set
            {
                // This setter keeps at most 80 characters. Null throws.
                if (value.Length > 80)
                    value = value.Substring (0, 80);
                importedToCompany = value;
            }
        }

        /// <summary>
        /// Gets or sets the record sub type.
        /// </summary>
        [XmlElement (ElementName = "Record_Sub_Type", Namespace = "")]
        public RecordSubType RecordSubType { get; set; }

        /// <summary>
        /// Gets or sets the originating message id.
        /// </summary>
        [XmlElement (ElementName = "Originating_Message_Id", Namespace = "")]
        public string OriginatingMessageId
        {
            get { return originatingMessageId; }
            set
            {
                // This limit is 50, which is shorter than the 80 allowed for MessageId. A value
                // copied from MessageId may lose its tail here.
                if (value.Length > 50)
                    value = value.Substring (0, 50);
                originatingMessageId = value;
            }
        }

        /// <summary>
        /// Gets or sets the message id.
        /// </summary>
        [XmlElement (ElementName = "Message_ID", Namespace = "")]
        public string MessageId
        {
            get { return messageId; }
            set
            {
                // This setter keeps at most 80 characters. Null throws.
                if (value.Length > 80)
                    value = value.Substring (0, 80);
                messageId = value;
            }
        }

        /// <summary>
        /// Gets or sets the sum message id.
        /// </summary>
        [XmlElement (ElementName = "Sum_Message_ID", Namespace = "")]
        public string SumMessageId
        {
            get { return sumMessageId; }
            set
            {
                // This setter keeps at most 80 characters. Null throws.
                if (value.Length > 80)
                    value = value.Substring (0, 80);
                sumMessageId = value;
            }
        }

        /// <summary>
        /// Gets or sets the text value.
        /// </summary>
        [XmlElement (ElementName = "Text", Namespace = "")]
        public bool Text { get; set; }

        /// <summary>
        /// Gets or sets the file reference.
        /// </summary>
        [XmlElement (ElementName = "File_Reference", Namespace = "")]
        public string FileReference
        {
            get { return fileReference; }
            set
            {
                // This setter keeps at most 30 characters. Null throws.
                if (value.Length > 30)
                    value = value.Substring (0, 30);
                fileReference = value;
            }
        }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        [XmlElement (ElementName = "Status_Code", Namespace = "")]
        public string StatusCode
        {
            get { return statusCode; }
            set
            {
                // This setter keeps at most 10 characters. Null throws.
                if (value.Length > 10)
                    value = value.Substring (0, 10);
                statusCode = value;
            }
        }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        [XmlElement (ElementName = "Error_Code", Namespace = "")]
        public string ErrorCode
        {
            get { return errorCode; }
            set
            {
                // This setter keeps at most 10 characters. Null throws.
                if (value.Length > 10)
                    value = value.Substring (0, 10);
                errorCode = value;
            }
        }

        /// <summary>
        /// Gets or sets the last monitoring day.
        /// </summary>
        [XmlElement (ElementName = "Last_Monitoring_Day", Namespace = "", DataType = "date")]
        public DateTime LastMonitoringDay { get; set; }

        /// <summary>
        /// Gets or sets the account statement number.
        /// </summary>
        [XmlElement (ElementName = "Account_Statement_No._Bank", Namespace = "")]
        public string AccountStatementNoBank
        {
            get { return acccountStatementNoBank; }
            set
            {
                // This setter keeps at most 20 characters. Null throws.
                if (value.Length > 20)
                    value = value.Substring (0, 20);
                acccountStatementNoBank = value;
            }
        }

        /// <summary>
        /// Gets or sets the bank.
        /// </summary>
        [XmlElement (ElementName = "Bank", Namespace = "")]
        public string Bank
        {
            get { return bank; }
            set
            {
                // This setter keeps at most 30 characters. Null throws.
                if (value.Length > 30)
                    value = value.Substring (0, 30);
                bank = value;
            }
        }

        /// <summary>
        /// Gets or sets the closing date.
        /// </summary>
        [XmlElement (ElementName = "Closing_Date", Namespace = "", DataType = "date")]
        public DateTime ClosingDate { get; set; }

        /// <summary>
        /// Created as XmlElement because Dalrodex uses - in element's name.
        /// Gets or sets the created date.
        /// </summary>
        [XmlElement (ElementName = "Created_-_Date", Namespace = "")]
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Gets or sets the starting balance.
        /// </summary>
        [XmlElement (ElementName = "Starting_Balance", Namespace = "", DataType = "decimal")]
        public decimal StartingBalance { get; set; }

        /// <summary>
        /// Gets or sets the balance.
        /// </summary>
        [XmlElement (ElementName = "Balance", Namespace = "", DataType = "decimal")]
        public decimal Balance { get; set; }

        /// <summary>
        /// Gets or sets the ending balance.
        /// </summary>
        [XmlElement (ElementName = "Ending_Balance", Namespace = "", DataType = "decimal")]
        public decimal EndingBalance { get; set; }

        /// <summary>
        /// Gets or sets the line no.
        /// </summary>
        [XmlElement (ElementName = "Line_No.", Namespace = "")]
        public string LineNo
        {
            get { return lineNo; }
            set
            {
                // LineNo is a string here, limited to 35 characters. On BankExportDataText the
                // same element name holds an int.
                if (value.Length > 35)
                    value = value.Substring (0, 35);
                lineNo = value;
            }
        }

        /// <summary>
        /// Gets or sets the posting type.
        /// </summary>
        [XmlElement (ElementName = "Posting_Type", Namespace = "")]
        public string PostingType
        {
            get { return postingType; }
            set
            {
                // This setter keeps at most 80 characters. Null throws.
                if (value.Length > 80)
                    value = value.Substring (0, 80);
                postingType = value;
            }
        }

        /// <summary>
        /// Gets or sets the posting date.
        /// </summary>
        [XmlElement (ElementName = "Posting_Date", Namespace = "", DataType = "date")]
        public DateTime PostingDate { get; set; }

        /// <summary>
        /// Gets or sets the value date.
        /// </summary>
        [XmlElement (ElementName = "Value_Date", Namespace = "", DataType = "date")]
        public DateTime ValueDate { get; set; }

        /// <summary>
        /// Gets or sets the original currency code.
        /// </summary>
        [XmlElement (ElementName = "Original_Currency_Code", Namespace = "")]
        public string OriginalCurrencyCode
        {
            get { return originalCurrencyCode; }
            set
            {
                // This setter keeps at most 10 characters. Null throws.
                if (value.Length > 10)
                    value = value.Substring (0, 10);
                originalCurrencyCode = value;
            }
        }

        /// <summary>
        /// Gets or sets the currency exchange rate.
        /// </summary>
        [XmlElement (ElementName = "Currency_Exchange_Rate", Namespace = "", DataType = "decimal")]
        public decimal CurrencyExchangeRate { get; set; }

        /// <summary>
        /// Gets or sets the amount.
        /// </summary>
        [XmlElement (ElementName = "Amount", Namespace = "", DataType = "decimal")]
        public decimal Amount { get; set; }

        /// <summary>
        /// Gets or sets the fee amount.
        /// </summary>
        [XmlElement (ElementName = "Fee_Amount", Namespace = "", DataType = "decimal")]
        public decimal FeeAmount { get; set; }

        /// <summary>
        /// Gets or sets the posting description.
        /// </summary>
        [XmlElement (ElementName = "Posting_Description", Namespace = "")]
        public string PostingDescription
        {
            get { return postingDescription; }
            set
            {
                // This setter keeps at most 250 characters, the same limit as the attached text
                // lines. Null throws.
                if (value.Length > 250)
                    value = value.Substring (0, 250);
                postingDescription = value;
            }
        }

        /// <summary>
        /// Gets or sets the own reference.
        /// </summary>
        [XmlElement (ElementName = "Own_Reference", Namespace = "")]
        public string OwnReference
        {
            get { return ownReference; }
            set
            {
                // This setter keeps at most 250 characters. Null throws.
                if (value.Length > 250)
                    value = value.Substring (0, 250);
                ownReference = value;
            }
        }

        /// <summary>
        /// Gets or sets the sender reference.
        /// </summary>
        [XmlElement (ElementName = "Sender_Reference", Namespace = "")]
        public string SenderReference
        {
            get { return senderReference; }
            set
            {
                // This setter keeps at most 250 characters. Null throws.
                if (value.Length > 250)
                    value = value.Substring (0, 250);
                senderReference = value;
            }
        }

        /// <summary>
        /// Gets or sets the bank reference.
        /// </summary>
        [XmlElement (ElementName = "Bank_Reference", Namespace = "")]
        public string BankReference
        {
            get { return bankReference; }
            set
            {
                // This setter keeps at most 250 characters. Null throws.
                if (value.Length > 250)
                    value = value.Substring (0, 250);
                bankReference = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the account.
        /// </summary>
        [XmlElement (ElementName = "Account_Name", Namespace = "")]
        public string AccountName
        {
            get { return accountName; }
            set
            {
                // This setter keeps at most 30 characters. Null throws.
                if (value.Length > 30)
                    value = value.Substring (0, 30);
                accountName = value;
            }
        }

        /// <summary>
        /// Gets or sets the IBANBBAN
        /// </summary>
        [XmlElement (ElementName = "IBANBBAN", Namespace = "")]
        public string IBANBBAN
        {
            get { return iBANBBAN; }
            set
            {
                // This setter keeps at most 50 characters. Null throws.
                if (value.Length > 50)
                    value = value.Substring (0, 50);
                iBANBBAN = value;
            }
        }

        /// <summary>
        /// Gets or sets the reversal
        /// </summary>
        [XmlElement (ElementName = "Reversal", Namespace = "")]
        public string Reversal
        {
            get { return reversal; }
            set
            {
                // Only the first character is kept. For example, "YES" is stored as "Y" and an
                // empty string stays empty.
                if (value.Length > 1)
                    value = value.Substring (0, 1);
                reversal = value;
            }
        }

        /// <summary>
        /// Gets or sets the payee info 1
        /// </summary>
        [XmlElement (ElementName = "Payee_info_1", Namespace = "")]
        public string PayeeInfoOne
        {
            get { return payeeInfoOne; }
            set
            {
                // Each of the five payee info lines keeps at most 80 characters. Null throws.
                if (value.Length > 80)
                    value = value.Substring (0, 80);
                payeeInfoOne = value;
            }
        }

        /// <summary>
        /// Gets or sets the payee info 2
        /// </summary>
        [XmlElement (ElementName = "Payee_info_2", Namespace = "")]
        public string PayeeInfoTwo
        {
            get { return payeeInfoTwo; }
            set
            {
                // This setter keeps at most 80 characters. Null throws.
                if (value.Length > 80)
                    value = value.Substring (0, 80);
                payeeInfoTwo = value;
            }
        }

        /// <summary>
        ///Gets or set the payee info 3
        /// </summary>
        [XmlElement (ElementName = "Payee_info_3", Namespace = "")]
        public string PayeeInfoThree
        {
            get { return payeeInfoThree; }
            set
            {
                // This setter keeps at most 80 characters. Null throws.
                if (value.Length > 80)
                    value = value.Substring (0, 80);
                payeeInfoThree = value;
            }
        }

        /// <summary>
        /// Gets or sets the payee info 4
        /// </summary>
        [XmlElement (ElementName = "Payee_info_4", Namespace = "")]
        public string PayeeInfoFour
        {
            get { return payeeInfoFour; }
            set
            {
                // This setter keeps at most 80 characters. Null throws.
                if (value.Length > 80)
                    value = value.Substring (0, 80);
                payeeInfoFour = value;
            }
        }

        /// <summary>
        /// Gets or sets the payee info 5
        /// </summary>
        [XmlElement (ElementName = "Payee_info_5", Namespace = "")]
        public string PayeeInfoFive
        {
            get { return payeeInfoFive; }
            set
            {
                // This setter keeps at most 80 characters. Null throws.
                if (value.Length > 80)
                    value = value.Substring (0, 80);
                payeeInfoFive = value;
            }
        }

        /// <summary>
        /// Gets or sets the customer identification
        /// </summary>
        [XmlElement (ElementName = "Customer_Identification", Namespace = "")]
        public string CustomerIdentification
        {
            get { return customerIdentification; }
            set
            {
                // This setter keeps at most 50 characters. Null throws.
                if (value.Length > 50)
                    value = value.Substring (0, 50);
                customerIdentification = value;
            }
        }

        /// <summary>
        /// Gets or sets the ref to primary document
        /// </summary>
        [XmlElement (ElementName = "Ref._to_Primary_Document", Namespace = "")]
        public string RefToPrimaryDocument
        {
            get { return refToPrimaryDocument; }
            set
            {
                // This setter keeps at most 50 characters. Null throws.
                if (value.Length > 50)
                    value = value.Substring (0, 50);
                refToPrimaryDocument = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference number
        /// </summary>
        [XmlElement (ElementName = "Reference_Number", Namespace = "", DataType = "decimal")]
        public decimal ReferenceNumber { get; set; }

        /// <summary>
        /// Gets or sets the archive reference
        /// </summary>
        [XmlElement (ElementName = "Archive_Reference", Namespace = "")]
        public string ArchiveReference
        {
            get { return archiveReference; }
            set
            {
                // This setter keeps at most 30 characters. Null throws.
                if (value.Length > 30)
                    value = value.Substring (0, 30);
                archiveReference = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference code 1
        /// </summary>
        [XmlElement (ElementName = "Reference_code_1", Namespace = "")]
        public string ReferenceCodeOne
        {
            get { return referenceCodeOne; }
            set
            {
                // Reference codes keep at most 10 characters, while their paired texts keep 180.
                if (value.Length > 10)
                    value = value.Substring (0, 10);
                referenceCodeOne = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference text 1
        /// </summary>
        [XmlElement (ElementName = "Reference_Text_1", Namespace = "")]
        public string ReferenceTextOne
        {
            get { return referenceTextOne; }
            set
            {
                // Reference texts keep at most 180 characters. Null throws.
                if (value.Length > 180)
                    value = value.Substring (0, 180);
                referenceTextOne = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference code 2
        /// </summary>
        [XmlElement (ElementName = "Reference_code_2", Namespace = "")]
        public string ReferenceCodeTwo
        {
            get { return referenceCodeTwo; }
            set
            {
                // This setter keeps at most 10 characters. Null throws.
                if (value.Length > 10)
                    value = value.Substring (0, 10);
                referenceCodeTwo = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference text 2
        /// </summary>
        [XmlElement (ElementName = "Reference_Text_2", Namespace = "")]
        public string ReferenceTextTwo
        {
            get { return referenceTextTwo; }
            set
            {
                // This setter keeps at most 180 characters. Null throws.
                if (value.Length > 180)
                    value = value.Substring (0, 180);
                referenceTextTwo = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference code 3
        /// </summary>
        [XmlElement (ElementName = "Reference_code_3", Namespace = "")]
        public string ReferenceCodeThree
        {
            get { return referenceCodeThree; }
            set
            {
                // This setter keeps at most 10 characters. Null throws.
                if (value.Length > 10)
                    value = value.Substring (0, 10);
                referenceCodeThree = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference text 3
        /// </summary>
        [XmlElement (ElementName = "Reference_Text_3", Namespace = "")]
        public string ReferenceTextThree
        {
            get { return referenceTextThree; }
            set
            {
                // This setter keeps at most 180 characters. Null throws.
                if (value.Length > 180)
                    value = value.Substring (0, 180);
                referenceTextThree = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference code 4
        /// </summary>
        [XmlElement (ElementName = "Reference_code_4", Namespace = "")]
        public string ReferenceCodeFour
        {
            get { return referenceCodeFour; }
            set
            {
                // This setter keeps at most 10 characters. Null throws.
                if (value.Length > 10)
                    value = value.Substring (0, 10);
                referenceCodeFour = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference text 4.
        /// </summary>
        [XmlElement (ElementName = "Reference_Text_4", Namespace = "")]
        public string ReferenceTextFour
        {
            get { return referenceTextFour; }
            set
            {
                // This setter keeps at most 180 characters. Null throws.
                if (value.Length > 180)
                    value = value.Substring (0, 180);
                referenceTextFour = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference code 5
        /// </summary>
        [XmlElement (ElementName = "Reference_code_5", Namespace = "")]
        public string ReferenceCodeFive
        {
            get { return referenceCodeFive; }
            set
            {
                // This setter keeps at most 10 characters. Null throws.
                if (value.Length > 10)
                    value = value.Substring (0, 10);
                referenceCodeFive = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference text 5
        /// </summary>
        [XmlElement (ElementName = "Reference_Text_5", Namespace = "")]
        public string ReferenceTextFive
        {
            get { return referenceTextFive; }
            set
            {
                // This setter keeps at most 180 characters. Null throws.
                if (value.Length > 180)
                    value = value.Substring (0, 180);
                referenceTextFive = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference code 6
        /// </summary>
        [XmlElement (ElementName = "Reference_code_6", Namespace = "")]
        public string ReferenceCodeSix
        {
            get { return referenceCodeSix; }
            set
            {
                // This setter keeps at most 10 characters. Null throws.
                if (value.Length > 10)
                    value = value.Substring (0, 10);
                referenceCodeSix = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference text 6
        /// </summary>
        [XmlElement (ElementName = "Reference_Text_6", Namespace = "")]
        public string ReferenceTextSix
        {
            get { return referenceTextSix; }
            set
            {
                // This setter keeps at most 180 characters. Null throws.
                if (value.Length > 180)
                    value = value.Substring (0, 180);
                referenceTextSix = value;
            }
        }

        /// <summary>
        /// Gets or sets the BIC SWIFT
        /// </summary>
        [XmlElement (ElementName = "BIC_SWIFT", Namespace = "")]
        public string BICSWIFT
        {
            get { return bICSWIFT; }
            set
            {
                // This setter keeps at most 20 characters. Null throws.
                if (value.Length > 20)
                    value = value.Substring (0, 20);
                bICSWIFT = value;
            }
        }

        /// <summary>
        /// Gets or sets the creditor account
        /// </summary>
        [XmlElement (ElementName = "Creditor_Account", Namespace = "")]
        public string CreditorAccount
        {
            get { return creditorAccount; }
            set
            {
                // This setter keeps at most 50 characters. Null throws.
                if (value.Length > 50)
                    value = value.Substring (0, 50);
                creditorAccount = value;
            }
        }

        /// <summary>
        /// Gets or sets the bank acc. statement line no
        /// </summary>
        [XmlElement (ElementName = "Bank_Acc._Statement_Line_No.", Namespace = "")]
        public int BankAccStatementLineNo { get; set; }

        /// <summary>
        /// Gets or sets the original amount
        /// </summary>
        [XmlElement (ElementName = "Original_Amount", Namespace = "", DataType = "decimal")]
        public decimal OriginalAmount { get; set; }

        /// <summary>
        /// Gets or sets the currency code
        /// </summary>
        [XmlElement (ElementName = "Currency_Code", Namespace = "")]
        public string CurrencyCode
        {
            get { return currencyCode; }
            set
            {
                // This setter keeps at most 3 characters, so "EURO" is stored as "EUR". Null
                // throws.
                if (value.Length > 3)
                    value = value.Substring (0, 3);
                currencyCode = value;
            }
        }

        /// <summary>
        /// Gets or sets the journal template name
        /// </summary>
        [XmlElement (ElementName = "Journal_Template_Name", Namespace = "")]
        public string JournalTemplateName
        {
            get { return journalTemplateName; }
            set
            {
                // This setter keeps at most 10 characters. Null throws.
                if (value.Length > 10)
                    value = value.Substring (0, 10);
                journalTemplateName = value;
            }
        }

        /// <summary>
        /// Gets or sets the journal batch name
        /// </summary>
        [XmlElement (ElementName = "Journal_Batch_Name", Namespace = "")]
        public string JournalBatchName
        {
            get { return journalBatchName; }
            set
            {
                // This setter keeps at most 10 characters. Null throws.
                if (value.Length > 10)
                    value = value.Substring (0, 10);
                journalBatchName = value;
            }
        }

        /// <summary>
        /// Gets or sets the journal line no.
        /// </summary>
        [XmlElement (ElementName = "Journal_Line_No.", Namespace = "")]
        public int JournalLineNo { get; set; }

        /// <summary>
        /// Gets or sets the Transferred amount
        /// </summary>
        [XmlElement (ElementName = "Transferred_Amount", Namespace = "", DataType = "decimal")]
        public decimal TransferredAmount { get; set; }

        /// <summary>
        /// Gets or sets the Trans. Amt. Currency Code
        /// </summary>
        [XmlElement (ElementName = "Trans._Amt._Curr._Code", Namespace = "")]
        public string TransAmtCurrCode
        {
            get { return transAmtCurrCode; }
            set
            {
                // This setter keeps at most 3 characters, the same as CurrencyCode. Null throws.
                if (value.Length > 3)
                    value = value.Substring (0, 3);
                transAmtCurrCode = value;
            }
        }

        /// <summary>
        /// Gets or sets the dynamic pay
        /// </summary>
        [XmlElement (ElementName = "DynamicPay", Namespace = "")]
        public bool DynamicPay { get; set; }

        /// <summary>
        /// Gets or sets the bank export texts
        /// </summary>
        [XmlArray ("Bank_Export_Texts")]
        [XmlArrayItem ("Bank_Export_Text")]
        public List<BankExportDataText> BankExportTexts { get; set; }

        /// <summary>
        /// Gets or sets the entries
        /// </summary>
        [XmlArray ("Entries")]
        [XmlArrayItem ("ChildEntry")]
        public List<BankExportData> Entries { get; set; }

        /// <summary>
        /// These are the backing fields for the truncating setters. They are null until assigned,
        /// and the getters return them unchanged.
        /// </summary>
        private string bankBookkeepingBranchCode;
        private string bankBranchNo;
        private string bankAccountNo;
        private string importedToCompany;
        private string originatingMessageId;
        private string messageId;
        private string fileReference;
        private string statusCode;
        private string errorCode;
        private string acccountStatementNoBank;
        private string bank;
        private string createdDate;
        private string postingType;
        private string originalCurrencyCode;
        private string postingDescription;
        private string ownReference;
        private string senderReference;
        private string bankReference;
        private string accountName;
        private string iBANBBAN;
        private string reversal;
        private string payeeInfoOne;
        private string payeeInfoTwo;
        private string payeeInfoThree;
        private string payeeInfoFour;
        private string payeeInfoFive;
        private string customerIdentification;
        private string refToPrimaryDocument;
        private string archiveReference;
        private string referenceCodeOne;
        private string referenceTextOne;
        private string referenceCodeTwo;
        private string referenceTextTwo;
        private string referenceCodeThree;
        private string referenceTextThree;
        private string referenceCodeFour;
        private string referenceTextFour;
        private string referenceCodeFive;
        private string referenceTextFive;
        private string referenceCodeSix;
        private string referenceTextSix;
        private string bICSWIFT;
        private string creditorAccount;
        private string currencyCode;
        private string journalTemplateName;
        private string journalBatchName;
        private string transAmtCurrCode;
        private string lineNo;
        private string feeAccountNo;
        private string feeType;
        private string documentNo;
        private string bankAccountNoXml;
        private string sumMessageId;
        private string creditDebitIdentifier;
    }
}
