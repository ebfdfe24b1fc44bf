/*
 * Converts bank text exports into QUAMEREN result XML, and converts QUAMEREN payment XML into
 * comma-separated payment lines, all through one IConverter. Account statement lines are grouped
 * into one Kontoudtog element per account. Each line becomes a Postering whose children are named
 * by the tag table from InitAccXMLTags, so the indices in that table and in CreateXMLAccStatement
 * must stay in step. Currency lines are split by Parse and each becomes a Valuta element. Payments
 * are dispatched by method code to Utility builders, logged as one batch through DBConnection, and
 * returned inside a CDATA section. The methods other than ConvertPaymentForm build their result by
 * loading a new root into the caller's resultXml.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using QUAMEREN;
using System.ComponentModel.Composition;
using System.Linq;
namespace UNITEL02 {
    /// <summary>
    /// The MEF Export attribute makes this class discoverable by a composition container as an
    /// IConverter. Its Channel metadata is the same text as the branchcode returned by
    /// GetPaymentMethods.
    /// </summary>
    [Export(typeof(IConverter))]
    [ExportMetadata("Channel", "UNITEL02")]
    [ExportMetadata("Description", "Corporate Netbank (Unitel PC)")]
    [ExportMetadata("Bank", "")]
    public class UNITELConverter : IConverter {

        #region "Declarations"
        #endregion

        #region "GetPaymentMethods"

        /// <summary>
        /// Fills resultXml with one fixed payment method entry. Nothing is read from input, and the
        /// method always returns true.
        /// </summary>
        public bool GetPaymentMethods(ref XmlDocument resultXml ) {

            // LoadXml discards whatever the caller's document held, so the result holds only what
            // is appended below.
            resultXml.LoadXml("<result></result>");

            //Add Payment Method
            XmlNode methods = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
            // Assigning InnerXml parses the fragment, so each tag becomes a child element of
            // methods rather than escaped text.
            methods.InnerXml = "<paymentmethod>1110100</paymentmethod><branchcode>UNITEL02</branchcode><maxadvis></maxadvis><method>45</method>" + 
                               "<channel>3</channel><channel2>100</channel2>" + 
                                "<description>Dansk kontooverførsel med kort konto advis</description>";
            resultXml.DocumentElement.AppendChild(methods);
            return true;
        }
        #endregion

        #region "AccountStatement"

        //Convert Account Statement
       public bool ConvertAccountStatement(string accountStatement, ref XmlDocument resultXml) {
            // strTmp stays empty and is passed as the namespace URI, so the header elements get no
            // namespace, which matches the root loaded below.
            string strTmp = "";
            int intFields;
            XmlNode objNode, objNodeType;
            XmlNode objKontoudtogNode = null;
            string strRegnr = "";

            var strLines = new List<string[]>();
            // Each entry in strLines holds the fields of one input line, split on commas.
            CommonTools.ReadFileLine(accountStatement, new[] { "," }, ref strLines);

            // Only the first field of the first line is checked. Its first six characters must be
            // NDEADK or NDEASE. A first field shorter than six characters makes Substring throw
            // ArgumentOutOfRangeException before the format message is reached.
            if ((strLines == null) || (strLines.Count == 0))
            {
                throw new Exception("No data to process");
            }
            else if ((strLines.First()[0].Substring(0,6) != "NDEADK") && (strLines.First()[0].Substring(0, 6) != "NDEASE"))
            {
                throw new Exception("The file format is incorrect according to the channel");
            }
            else
            {
                // Loading this root wipes earlier content. The root has an empty namespace URI,
                // which CreateXMLAccStatement reads back for its own elements.
                resultXml.LoadXml("<result><Bank>UNITEL</Bank></result>");

                // Lines are expected to be grouped by account. A header is written whenever field
                // 2 differs from the previous line's, so an account that reappears after another
                // account gets a second Kontoudtog element.
                foreach (string[] fields in strLines){
                    intFields = fields.Length;

                    //If Regnr changes, create Kontoudtog header nodes
                    if (strRegnr != fields[2])
                    {
                        // Example: lines whose field 2 reads 111, 111, 222 give two Kontoudtog
                        // elements, the first holding two Postering children and the second
                        // holding one.
                        strRegnr = fields[2];

                        objNode = resultXml.DocumentElement;

                        // Dannelsestidspunkt, Startsaldo and Slutsaldo are written empty. Only
                        // Regnummer, Kontonummer and the optional HeaderIBAN carry data.
                        objNodeType = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", strTmp);
                        objNodeType.InnerText = "";
                        objNode.AppendChild(objNodeType);

                        objNode = objNodeType;

                        objNodeType = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", strTmp);
                        objNodeType.InnerText = "";
                        objNode.AppendChild(objNodeType);

                        objNodeType = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", strTmp);
                        // Regnummer takes field 1, while the grouping key and Kontonummer below
                        // take field 2.
                        objNodeType.InnerText = fields[1];
                        objNode.AppendChild(objNodeType);

                        objNodeType = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", strTmp);
                        objNodeType.InnerText = fields[2];
                        objNode.AppendChild(objNodeType);

                        objNodeType = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", strTmp);
                        objNodeType.InnerText = "";
                        objNode.AppendChild(objNodeType);

                        objNodeType = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", strTmp);
                        objNodeType.InnerText = "";
                        objNode.AppendChild(objNodeType);

                        // Field 41 exists only when a line has at least 42 fields. It gets the
                        // same conversion as amounts: every "+" is removed and every dot becomes a
                        // comma.
                        if (intFields >= 42)
                        {
                            objNodeType = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", strTmp);
                            objNodeType.InnerText = fields[41].Replace(".", ",").Replace("+", "");
                            objNode.AppendChild(objNodeType);
                        }

                        // Kept across loop iterations, so the following lines of the same account
                        // append their Postering under this header.
                        objKontoudtogNode = objNode;
                    }

                    // Called for every line, including the line that opened the header, so that
                    // line also yields a Postering.
                    CreateXMLAccStatement(intFields, fields, ref resultXml, objKontoudtogNode);
                }
            }

            return true; 

        }

        private int ParseAccRecord(string strSource, string strParseChar, ref string[] strTarget, Boolean boolRemoveQuotes) {
            int intCount = 0;
            string strTmp;
            var objResultStrings = new List<string>();

            // Source string is parsed for the first strParseChar which is then stripped off to create a substring. This is repeated until strSource is empty 
            // and as each string is parased and stripped from strSource it is placed in objResultStrings
            do {
                int strParseCharIndex = strSource.IndexOf(strParseChar);

                if (strParseCharIndex > -1) {
                    strTmp = strSource.Substring(0, strParseCharIndex);
                    strSource = strSource.Substring(strParseCharIndex + strParseChar.Length);
                }
                else {
                    strTmp = strSource.Replace(char.ConvertFromUtf32(34), "");
                    strSource = "";
                }

                intCount++;

                if (boolRemoveQuotes) {
                    objResultStrings.Add(strTmp.Replace(char.ConvertFromUtf32(34), ""));
                }
                else {
                    objResultStrings.Add(strTmp);
                }

            } while (strSource != "");

            strTarget = new string[objResultStrings.Count];
            objResultStrings.CopyTo(strTarget);

            return objResultStrings.Count;
        }

        /// <summary>
        /// Splits strSource on strParseChar into strTarget in order and returns the number of
        /// fields written. Exactly one character is skipped after each match, so a single-character
        /// separator is assumed. strSource is passed by ref and is empty when the method returns,
        /// which clears the caller's variable. strTarget must be at least as long as the field
        /// count, or the write throws IndexOutOfRangeException.
        /// </summary>
        private int Parse(ref string strSource, string strParseChar, ref string[] strTarget, bool boolRemoveQuotes) {
            int count = 0;
            string strTmp = null;

            // Source string is parsed for the first strParseChar which is then stripped off to create a substring. This is repeated until strSource is empty 
            // And as each string is parased and stripped from strSource it is placed in objResultStrings
            do {
                // Example: "a,b,,c" yields a, b, "" and c and returns 4. "a,b," yields a and b and
                // returns 2, because the loop ends once the remainder is empty, so a trailing
                // empty field is dropped. An empty source yields one empty field and returns 1.
                int strIndex = strSource.IndexOf(strParseChar);

                if (strIndex >= 0) {
                    strTmp = strSource.Substring(0, strIndex);
                    strSource = strSource.Substring(strIndex + 1, strSource.Length - strIndex - 1);
                }
                else {
                    strTmp = strSource;
                    strSource = "";
                }

                // With boolRemoveQuotes, every double quote anywhere in the field is removed, not
                // only those at its ends, so "USD" in quotes becomes USD.
                if (boolRemoveQuotes) {
                    strTarget[count] = strTmp.Replace(char.ConvertFromUtf32(34), "");
                }
                else {
                    strTarget[count] = strTmp;
                }

                count++;

            } while (strSource != "");

            return count;
        }

        /// <summary>
        /// Returns the field at intIndex, or an empty string when the record is too short, so
        /// optional trailing fields can be read without bounds checks. For a 45-field record, index
        /// 44 returns that field and index 45 returns "".
        /// </summary>
        private static string AccField(string[] strFields, int intIndex) {
            return intIndex < strFields.Length ? strFields[intIndex] : "";
        }

        /// <summary>
        /// Appends one Postering under objKontoudtogNode, naming its children from InitAccXMLTags
        /// and taking their text from fixed field indices. Fields up to index 35 are read directly,
        /// so any record of two or more fields needs at least 36 fields or indexing throws.
        /// Amount-like fields are reformatted by removing "+" and turning "." into ",", so
        /// "+1234.50" becomes "1234,50" and "-12.00" becomes "-12,00".
        /// </summary>
        private void CreateXMLAccStatement(int intFields, string[] strFields, ref XmlDocument resultXml, XmlNode objKontoudtogNode) {
            string tag = "";
            XmlNode objPosteringNode, objNode;
            string[] xmlTags = new string[36];

            // If the record is not a statement entry there is nothing to create, so return
            if (intFields < 2) {
                return;
            }

            // Must run before any xmlTags lookup. The array was sized 36 to hold every index this
            // call sets.
            InitAccXMLTags(ref xmlTags);

            // Using the root's namespace keeps new elements in their parent's namespace, so they
            // serialize without an xmlns attribute. With the root loaded in
            // ConvertAccountStatement, this is the empty string.
            tag = resultXml.DocumentElement.NamespaceURI;
            objNode = objKontoudtogNode;

            objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", tag);
            objNode.AppendChild(objPosteringNode);

            // From here on, objNode is the Postering element, and every child below is appended to
            // it until the Advisering blocks.
            objNode = objPosteringNode;

            // Mapping: Posteringstype comes from field 13, Posteringsdato from 6, Rentedato from
            // 7, Valutakode from 3, Belob from 8, Posteringstekst from 17, Afsenderreference from
            // 19, Bankreference from 21 and Saldo from 35. Valutakurs and Egenreference are
            // written empty.
            objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[0], tag);
            objPosteringNode.InnerText = strFields[13];
            objNode.AppendChild(objPosteringNode);

            objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[1], tag);
            objPosteringNode.InnerText = strFields[6];
            objNode.AppendChild(objPosteringNode);

            objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[2], tag);
            objPosteringNode.InnerText = strFields[7];
            objNode.AppendChild(objPosteringNode);

            objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[3], tag);
            objPosteringNode.InnerText = strFields[3];
            objNode.AppendChild(objPosteringNode);

            objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[4], tag);
            objPosteringNode.InnerText = "";
            objNode.AppendChild(objPosteringNode);

            objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[5], tag);
            // Example: "+1500.25" gives "1500,25". A leading minus is kept, so only a plus sign
            // disappears.
            objPosteringNode.InnerText = strFields[8].Replace(".", ",").Replace("+", "");
            objNode.AppendChild(objPosteringNode);

            objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[6], tag);
            objPosteringNode.InnerText = strFields[17];
            objNode.AppendChild(objPosteringNode);

            objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[7], tag);
            objPosteringNode.InnerText = "";
            objNode.AppendChild(objPosteringNode);

            objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[8], tag);
            objPosteringNode.InnerText = strFields[19];
            objNode.AppendChild(objPosteringNode);

            objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[9], tag);
            objPosteringNode.InnerText = strFields[21];
            objNode.AppendChild(objPosteringNode);

            objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[10], tag);
            // Saldo is the highest index read without AccField, which sets the 36-field minimum
            // for any record that reaches this method.
            objPosteringNode.InnerText = strFields[35].Replace(".", ",").Replace("+", "");
            objNode.AppendChild(objPosteringNode);

            // Records with more than 38 fields are read up to index 51, and any of fields 40 to 51
            // that a record lacks is written with empty text. Records with 38 fields or fewer
            // take the else branch, which writes the same elements with empty text so that
            // every Postering has the same child layout.
            if (intFields > 38) {

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[12], tag);
                // AccField lets records with between 39 and 51 fields pass. Whatever they lack
                // from fields 40 to 51 is written as empty text.
                objPosteringNode.InnerText = AccField(strFields, 40).Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[13], tag);
                objPosteringNode.InnerText = AccField(strFields, 41).Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[14], tag);
                objPosteringNode.InnerText = AccField(strFields, 42).Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[15], tag);
                objPosteringNode.InnerText = AccField(strFields, 43).Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[16], tag);
                objPosteringNode.InnerText = AccField(strFields, 44).Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[17], tag);
                objPosteringNode.InnerText = AccField(strFields, 45).Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[18], tag);
                objPosteringNode.InnerText = AccField(strFields, 46).Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[19], tag);
                objPosteringNode.InnerText = AccField(strFields, 47).Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[20], tag);
                objPosteringNode.InnerText = AccField(strFields, 48).Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[21], tag);
                objPosteringNode.InnerText = AccField(strFields, 49).Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[22], tag);
                objPosteringNode.InnerText = AccField(strFields, 50).Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[23], tag);
                objPosteringNode.InnerText = AccField(strFields, 51).Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[24], tag);
                // Refkode1 to Reftekst6 come in order from fields 16 to 27, so Refkode2 holds
                // field 18 and Reftekst6 holds field 27. Fields 17, 19 and 21 also appear above as
                // Posteringstekst, Afsenderreference and Bankreference.
                objPosteringNode.InnerText = strFields[16].Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[25], tag);
                objPosteringNode.InnerText = strFields[17].Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[26], tag);
                objPosteringNode.InnerText = strFields[18].Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[27], tag);
                objPosteringNode.InnerText = strFields[19].Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[28], tag);
                objPosteringNode.InnerText = strFields[20].Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[29], tag);
                objPosteringNode.InnerText = strFields[21].Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[30], tag);
                objPosteringNode.InnerText = strFields[22].Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[31], tag);
                objPosteringNode.InnerText = strFields[23].Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[32], tag);
                objPosteringNode.InnerText = strFields[24].Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[33], tag);
                objPosteringNode.InnerText = strFields[25].Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[34], tag);
                objPosteringNode.InnerText = strFields[26].Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[35], tag);
                objPosteringNode.InnerText = strFields[27].Replace(".", ",").Replace("+", "");
                objNode.AppendChild(objPosteringNode);

                // Advisering
                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", tag);
                // This empty Advisering element becomes the parent of the Tekst lines added below.
                // objPosteringNode still points to it after this append.
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                int intTmp;

                // Advisering Enhanced
                if (intFields > 53 && strFields[52] != "0" & int.TryParse(strFields[52], out intTmp)) {
                    // Runs only when there are more than 53 fields and field 52 is a non-zero
                    // integer. That integer counts Tekst lines starting at field 53, so "2" adds
                    // fields 53 and 54. Every field from 53 up to 52 plus the count must exist, or
                    // indexing throws.
                    objNode = objPosteringNode;
                    int.TryParse(strFields[52], out intTmp);

                    for (int i = 53; i < 53 + intTmp; i++) {
                        objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", tag);
                        objPosteringNode.InnerText = strFields[i];
                        objNode.AppendChild(objPosteringNode);
                    }
                    // Points objPosteringNode back at Advisering, so the second block below
                    // appends its Tekst lines to the same element.
                    objPosteringNode = objNode;
                }


                // Advisering
                if (strFields[28] != "0" & int.TryParse(strFields[28], out intTmp)) {
                    // Field 28 holds a second Tekst count, with the text starting at field 29, so
                    // "3" appends fields 29, 30 and 31. "0" or non-numeric text adds nothing, and
                    // a negative number passes the check but runs no loop iteration. When both
                    // blocks fire, the Tekst lines from field 53 onward come before those from
                    // field 29.
                    objNode = objPosteringNode;
                    int.TryParse(strFields[28], out intTmp);

                    for (int i = 29; i < 29 + intTmp; i++) {
                        objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", tag);
                        objPosteringNode.InnerText = strFields[i];
                        objNode.AppendChild(objPosteringNode);
                    }

                    return;
                }

            }
            else {

                // Records of 38 fields or fewer get the same elements with empty text, and their
                // Advisering never receives Tekst children.
                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[12], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[13], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[14], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[15], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[16], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[17], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[18], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[19], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[20], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[21], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[22], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[23], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[24], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[25], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[26], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[27], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[28], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[29], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[30], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[31], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[32], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[33], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[34], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[35], tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);

                // Advisering
                objPosteringNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", tag);
                objPosteringNode.InnerText = "";
                objNode.AppendChild(objPosteringNode);
            }
        }

        #endregion

        #region "CurrencyList"

       //Convert Currency List
       public bool ConvertCurrencyList(string exchangeRates, ref XmlDocument resultXml) {
            string[] strCurrArray = null;
            string[] strFields;

            // ReadFileLine fills strCurrArray, and the count it returns bounds the loop below.
            int intRecords = CommonTools.ReadFileLine(exchangeRates, ref strCurrArray);

            // Replaces earlier content. Every Valuta element is appended under this root.
            resultXml.LoadXml("<result></result>");

            for (int i = 0; i < intRecords; i++) {
                // Blank lines are skipped, so they produce no Valuta element.
                if (strCurrArray[i] == "") {
                    continue;
                }
                // Each line gets its own array, so a short line takes no values from an earlier
                // line. Any line with more than 15 fields throws.
                strFields = new string[15];
                // strCurrArray[i] is passed by ref and is left empty once Parse consumes it.
                // Double quotes are removed from every field.
                int intFields = Parse(ref strCurrArray[i], ",", ref strFields, true);
                CreateXMLCurrList(intFields, strFields, ref resultXml);
            }

            return true;
        }

        /// <summary>
        /// Sets indices 0 to 6 of xmlTags, so the caller must pass an array of at least seven
        /// entries.
        /// </summary>
        private void InitCurrXmlTags(ref string[] xmlTags) {
            xmlTags[0] = "Dato";
            xmlTags[1] = "Tidspunkt";
            xmlTags[2] = "Valutakode";
            xmlTags[3] = "Nationalbankkurs";
            xmlTags[4] = "Kobskurs";
            xmlTags[5] = "Salgskurs";
            xmlTags[6] = "Kurstype";
        }

        /// <summary>
        /// Appends one Valuta element. Dato is left empty, and Valutakode, Nationalbankkurs,
        /// Kobskurs and Salgskurs are taken from fields 0 to 3 with decimal dots turned into
        /// commas. For example, fields USD, 6.52, 6.48 and 6.56 give USD, 6,52, 6,48 and 6,56. The
        /// array holds null past the parsed fields, so a line with fewer than four fields makes
        /// Replace throw NullReferenceException.
        /// </summary>
        private void CreateXMLCurrList(int intFields, string[] strFields, ref XmlDocument resultXml) {
            string tag = "";
            XmlNode objCurrNode;
            XmlNode objNode;
            string[] xmlTags = new string[7];

            InitCurrXmlTags(ref xmlTags);

            // As in the statement code, new nodes take the root's namespace, so they sit in the
            // same namespace as the root.
            XmlElement root = resultXml.DocumentElement;
            tag = root.NamespaceURI;

            objNode = resultXml.CreateNode(XmlNodeType.Element, "Valuta", tag);
            root.AppendChild(objNode);
            XmlNode objRoot = objNode;

            objCurrNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[0], tag);
            objCurrNode.InnerText = "";
            objRoot.AppendChild(objCurrNode);

            objCurrNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[2], tag);
            objCurrNode.InnerText = strFields[0].Replace(char.ConvertFromUtf32(34), "");
            objRoot.AppendChild(objCurrNode);

            objCurrNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[3], tag);
            objCurrNode.InnerText = strFields[1].Replace(".", ",");
            objRoot.AppendChild(objCurrNode);

            objCurrNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[4], tag);
            objCurrNode.InnerText = strFields[2].Replace(".", ",");
            objRoot.AppendChild(objCurrNode);

            objCurrNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[5], tag);
            objCurrNode.InnerText = strFields[3].Replace(".", ",");
            objRoot.AppendChild(objCurrNode);
        }


        #endregion

        #region "PaymentForm"

        //Convert Payment form
        public bool ConvertPaymentForm(string paymentForm, ref XmlDocument resultXml ) {
            // Payment forms are not parsed in this class. The NETS standard-format converter fills
            // resultXml.
            NETS objNets = new NETS();

            // The NETS return value is passed back unchanged as this method's result.
            return objNets.ConvertStandardFormat(ref paymentForm, ref resultXml);            
        }
        #endregion

        #region "Payment"

        /// <summary>
        /// Convert Payment
        /// </summary>
        /// <param name="paymentXml"></param>
        /// <param name="resultXml"></param>
        /// <param name="usedChannel"></param>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel) {

            int i ;
            XmlNodeList objPropertyNodes;

           
            var strBuilder = new System.Text.StringBuilder();
            string strTmp = "";
            string strInsertPrefix = "";

            string variableSignature;
            string transactionTimeStart = "";
            string transactionTimeFinish;
            int countForException =0;
         
            
            // variableSignature is the message id read from the payment document. Every
            // transaction log row of this call is given it.
            variableSignature = LoggingCommenTools.ReturnMessageId(paymentXml);
           
            // Only Betaling elements directly under the document element are processed. An empty
            // list skips the try block and returns an empty payments section.
            objPropertyNodes = (paymentXml.DocumentElement.SelectNodes("Betaling"));

            if ((objPropertyNodes.Count > 0))
            {
                try
                {
                    i = 0;

                        int intFieldCntr = -1;
                        foreach (XmlNode objNode in objPropertyNodes) {
                            // Start and finish times are taken around the line builder for each
                            // payment and written to its log row to the millisecond.
                            transactionTimeStart = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            strTmp = "";
                            var paymentNode = objNode;

                            //paymentmethod 
                            var strPaymentMethod = paymentNode.SelectSingleNode("Betalingsmetode").InnerText;
                            // The method code picks the Utility builder that writes this payment's
                            // output line into strTmp. Codes 45, 55 and 57 are domestic account
                            // transfers, 46 is a payment form, 47 a domestic cheque, 48 to 52 and
                            // 56 foreign account transfers, 54 a foreign cheque and 43 a transfer
                            // request. A missing Betalingsmetode element makes the InnerText read
                            // above throw, which the catch below handles like any other failure.
                            switch (strPaymentMethod) {
                                    
                                case "45":
                                case "57":
                                case "55":
                                    Utility.CreateDomesticAccountTransfer(ref strTmp, ref paymentNode);
                                    break;
                                case "46":
                                    Utility.CreateDomesticPaymentformTransfer(ref strTmp, ref paymentNode);
                                    break;
                                case "47":
                                    Utility.CreateDomesticCheckTransfer(ref strTmp, ref paymentNode);
                                    break;
                                case "48":
                                case "49":
                                case "50":
                                case "51":
                                case "52":
                                case "56":
                                    Utility.CreateForeignAccountTranfer(ref strTmp, ref paymentNode);
                                    break;
                                case "54":
                                    Utility.CreateForeignCheckTranfer(ref strTmp, ref paymentNode);
                                    break;
                                case "43":
                                    Utility.CreateRequestForTranfer(ref strTmp, ref paymentNode);
                                    break;
                                default:
                                    // Any other code, such as 44 or 53, stops the whole batch. The
                                    // exception reaches the catch below along with the count of
                                    // payments already done.
                                    throw new Exception($"QUAMEREN error Message: {strPaymentMethod} is not supported");
                            }



                            intFieldCntr++;
                            i++;

                            // AppendLine ends each payment's text with a newline, so the output
                            // holds one line per payment in input order.
                            strBuilder.AppendLine(strTmp);

                            transactionTimeFinish = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");



                            // The returned value replaces strInsertPrefix on each pass, so the log
                            // values of all payments accumulate across iterations.
                            strInsertPrefix = DBConnection.GenerateColumnValuesForTransactionLog(strInsertPrefix, variableSignature, EnumTransactionType.Main(TransactionType.CommaSeparated), usedChannel, transactionTimeStart, transactionTimeFinish, objNode);
                            // Incremented only after a payment's line and log values are both
                            // built, so on failure it equals the number of payments that
                            // completed.
                            countForException = countForException + 1;
                        }
                    

                    // The log is written in one call after the loop. If any payment throws, this
                    // call is never reached and none of the batch's rows are written here.
                    DBConnection.ExecuteTransactionFromString(strInsertPrefix);
                }
                catch (Exception ec)
                {
                    // The handler receives the channel, the exception, all payment nodes and the
                    // success count. The exception is then rethrown, so the caller gets no result
                    // document.
                    CustomExceptionHandler.ExceptionHandlerCommaSeparated(usedChannel, ec, objPropertyNodes, countForException);
                    throw ec;
                }
            }

            XmlNode objNewNode;
            XmlElement objMainNode;
            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            // resultXml is replaced only after every payment has succeeded. On an exception, this
            // method leaves the caller's document untouched.
            resultXml.LoadXml("<result></result>");
            objMainNode = resultXml.DocumentElement;

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, "payments", "");

            // A CDATA section holds the payment lines as raw text, so commas, quotes and line
            // breaks inside them need no XML escaping.
            var objNode2 = resultXml.CreateNode(XmlNodeType.CDATA, "", "");
            objNewNode.AppendChild(objNode2);

            // Setting InnerText on the CDATA node after it was appended sets its data in place, so
            // the payments element ends up holding the full text.
            objNode2.InnerText = strBuilder.ToString();

            objMainNode.AppendChild(objNewNode);


            return true;
        }

        #endregion

        #region "Version"

        /// <summary>
        /// Version
        /// </summary>
        /// <param name="resultXml"></param>
        /// <returns></returns>

        public bool Version(ref XmlDocument resultXml)
        {
            // Loads a fixed version string and always returns true.
            resultXml.LoadXml("<result><version>Dalrodex Nordea Converter 1.00.00 (UNITEL02)</version></result>");
            return true;

        }
        #endregion

        #region "Declarations"

        /// <summary>
        /// Order matters: CreateXMLAccStatement refers to these tags by position, so inserting or
        /// moving an entry shifts which field lands in which element. The array passed in must have
        /// at least 36 entries.
        /// </summary>
        private void InitAccXMLTags(ref string[] xmlTags) {
            xmlTags[0] = "Posteringstype";
            xmlTags[1] = "Posteringsdato";
            xmlTags[2] = "Rentedato";
            xmlTags[3] = "Valutakode";
            xmlTags[4] = "Valutakurs";
            xmlTags[5] = "Belob";                                                                      // Note: This must be converted to standard format xnnnnn,mm
            xmlTags[6] = "Posteringstekst";
            xmlTags[7] = "Egenreference";
            xmlTags[8] = "Afsenderreference";
            xmlTags[9] = "Bankreference";
            xmlTags[10] = "Saldo";                                                                      // Note: This value must converted to standard format
            xmlTags[11] = "Tekst";
            xmlTags[12] = "Kontonavn";
            xmlTags[13] = "IBAN";
            xmlTags[14] = "Tilbageforsel";
            xmlTags[15] = "Indbetaler1";
            xmlTags[16] = "Indbetaler2";
            xmlTags[17] = "Indbetaler3";
            xmlTags[18] = "Indbetaler4";
            xmlTags[19] = "Indbetaler5";
            xmlTags[20] = "Debitorident";
            xmlTags[21] = "Refprimdok";
            xmlTags[22] = "Meddelelsesnr";
            xmlTags[23] = "Arkivopl";
            xmlTags[24] = "Refkode1";
            xmlTags[25] = "Reftekst1";
            xmlTags[26] = "Refkode2";
            xmlTags[27] = "Reftekst2";
            xmlTags[28] = "Refkode3";
            xmlTags[29] = "Reftekst3";
            xmlTags[30] = "Refkode4";
            xmlTags[31] = "Reftekst4";
            xmlTags[32] = "Refkode5";
            xmlTags[33] = "Reftekst5";
            xmlTags[34] = "Refkode6";
            xmlTags[35] = "Reftekst6";

        }

#endregion
    }
}
