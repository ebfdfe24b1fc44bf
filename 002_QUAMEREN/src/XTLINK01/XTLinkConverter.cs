/*
 * Registers a converter with a MEF container and translates between a host's XML and record
 * strings held in the record attribute of data elements. ConvertAccountStatement reads each
 * incoming data element's record and splits it with Utility.ParseXT into 161 positional fields
 * plus optional message lines. It rebuilds those as named child elements of one record element per
 * input record. ConvertPayment goes the other way: for each Betaling element it has Utility build
 * one record string, or one per structured advice line, and stores each as a data element inside a
 * dated package under result/function/body. Version writes a fixed identification document, and
 * all three methods write into the caller's XmlDocument and return true whenever they finish.
 */
using System.ComponentModel.Composition;
using System.Xml;
using System;

namespace XTLINK01
{
    /// <summary>
    /// The Export attribute registers the class under the IXmlConverter contract, so a MEF
    /// container that imports that contract can find it without a direct reference. The metadata
    /// entries travel with the export, which lets an importer choose a converter by its Channel
    /// value before creating it. Because the interface members are implemented explicitly, callers
    /// reach them only through an IXmlConverter reference, never through a variable typed as this
    /// class.
    /// </summary>
    [
    Export(typeof(QUAMEREN.IXmlConverter)),
    ExportMetadata("Channel", "XTLINK01"),
    ExportMetadata("Description", ""),
    ExportMetadata("Bank","")
    ]
    public class XTLinkConverter : QUAMEREN.IXmlConverter
    {
        /// <summary>
        /// LoadXml replaces the whole content of the document the caller passed, so any earlier
        /// nodes in it are dropped. The ref parameter is not reassigned; the existing object is
        /// filled in place, so the caller must pass a constructed XmlDocument rather than null.
        /// </summary>
        bool QUAMEREN.IXmlConverter.Version(ref XmlDocument resultXml)
        {
            // The identification text sits at result/version, so a caller reads it by selecting
            // that path rather than the document element's own text.
            resultXml.LoadXml("<result><version>Dalrodex XTendLink Converter 1.00.01 (XTLink01)</version></result>");

            // Nothing in the method reports failure through the return value, so true is the only
            // result; a malformed literal would surface as an exception from LoadXml instead.
            return true;
        }

        /// <summary>
        /// Turns an incoming statement document into one record element per data element, all under
        /// a single result root after its Bank element. With two input records the output has the
        /// shape result, Bank, record testcount 1, record testcount 2, where each record holds 161
        /// field elements and possibly a message element. The statement document is only read; all
        /// output goes into resultXml.
        /// </summary>
        bool QUAMEREN.IXmlConverter.ConvertAccountStatement(XmlDocument accountStatement, ref XmlDocument resultXml)
        {
            XmlNodeList xmlNodeList;
            XmlNode xmlNodeRecord, xmlNodeField, entry;
            // There is one slot per positional field, 161 in all, matching the 161 numbered
            // element blocks below. The array is allocated once and reused for every record, which
            // is why it is cleared before each parse. Slot k feeds the block numbered k + 1, so
            // field[0] is block 1 and field[160] is block 161.
            string[] field = new string[161];
            // Starts as null and is handed to ParseXT by ref. The message block further down
            // indexes into it only when the message count is positive, so by then it needs at
            // least that many entries.
            string[] messageLines = null;

            // Resets resultXml to a fresh root holding only the Bank element; every record built
            // below is appended after it. With no matching data elements the caller still receives
            // this one-element result.
            resultXml.LoadXml("<result><Bank>XTLINK</Bank></result>");

            // The path has no leading slash but is evaluated from the document node, so it only
            // matches when the root element is amcxtendlink. Each matching data element stands for
            // one statement record, taken in document order.
            xmlNodeList = accountStatement.SelectNodes(@"amcxtendlink/functionfeedback/body/package/data");

            // An empty selection skips all the work and leaves only the root written above.
            if (xmlNodeList.Count > 0)
            {
                // entry is the result root; each finished record is appended to it at the end of
                // the loop body, so records keep their input order.
                entry = resultXml.DocumentElement;

                for (int i = 0; i < xmlNodeList.Count; i++)
                {
                    // Creating the record from resultXml makes the result document its owner.
                    // Field nodes created through its OwnerDocument can then be appended to it,
                    // which would throw for nodes belonging to another document.
                    xmlNodeRecord = resultXml.CreateElement("record");

                    string record = "", separator;

                    XmlNode item = xmlNodeList.Item(i);

                    // Every data element is expected to carry a record attribute: GetNamedItem
                    // returns null when it is absent, and reading Value from null throws, ending
                    // the whole conversion with earlier records already in the result.
                    record = item.Attributes.GetNamedItem("record").Value;

                    // Char.ConvertFromUtf32(34) is the double quote character, so the delimiter
                    // handed to ParseXT is the three-character sequence quote, comma, quote. A
                    // lone comma inside a value does not match that sequence.
                    separator = Char.ConvertFromUtf32(34) + "," + Char.ConvertFromUtf32(34);

                    // ParseXT fills both field and messageLines through ref. It sets only the fields
                    // the record holds, so each record starts from empty fields.
                    for (int k = 0; k < field.Length; k++) field[k] = "";
                    Utility.ParseXT(record, separator, ref field, ref messageLines);

                    // 1
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "integratorsystem", "");
                    // Each of the 161 blocks below follows the same three steps: create an element
                    // named for the field, set its text from the slot at the block number minus
                    // one, and append it to the record. InnerText stores the value as text, so
                    // characters such as < or & in a value are escaped on output and the result
                    // stays well-formed.
                    xmlNodeField.InnerText = field[0];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 2
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "country", "");
                    xmlNodeField.InnerText = field[1];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 3
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "versionno", "");
                    xmlNodeField.InnerText = field[2];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 4
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "testindicator", "");
                    xmlNodeField.InnerText = field[3];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 5
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "Field5", "");
                    // XML element names are case-sensitive, so names like Field5 here and
                    // lowercase field31 further down are distinct. Anything reading the output
                    // must use the exact names written in these blocks, and renaming one changes
                    // the output format.
                    xmlNodeField.InnerText = field[4];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 6
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "Field6", "");
                    xmlNodeField.InnerText = field[5];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 7
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "Field7", "");
                    xmlNodeField.InnerText = field[6];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 8
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "recordtypeindicator", "");
                    // Positions 8 to 10 carry the record type, content and status indicators. They
                    // are copied as text with no check on their values, so every record gets the
                    // same element set whatever its type.
                    xmlNodeField.InnerText = field[7];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 9
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "recordcontentindicator", "");
                    xmlNodeField.InnerText = field[8];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 10
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "recordstatusindicator", "");
                    xmlNodeField.InnerText = field[9];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 11
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownbankagreementno", "");
                    xmlNodeField.InnerText = field[10];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 12
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownbankdivisionno", "");
                    xmlNodeField.InnerText = field[11];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 13
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "CompanyName", "");
                    // CompanyName is one of the mixed-case names, and the output keeps it exactly
                    // so beside lowercase neighbours such as companylegalno.
                    xmlNodeField.InnerText = field[12];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 14
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "companylegalno", "");
                    xmlNodeField.InnerText = field[13];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 15
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "onbehalfof", "");
                    xmlNodeField.InnerText = field[14];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 16
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "journalnumber", "");
                    xmlNodeField.InnerText = field[15];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 17
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "deliveryno", "");
                    xmlNodeField.InnerText = field[16];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 18
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "shavalue", "");
                    xmlNodeField.InnerText = field[17];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 19
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "originaltransid", "");
                    xmlNodeField.InnerText = field[18];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 20
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "originalmsgref", "");
                    xmlNodeField.InnerText = field[19];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 21
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "originalsenderref", "");
                    xmlNodeField.InnerText = field[20];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 22
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "originalreceiverref", "");
                    xmlNodeField.InnerText = field[21];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 23
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "originalreceiverspecref", "");
                    xmlNodeField.InnerText = field[22];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 24
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownreference", "");
                    xmlNodeField.InnerText = field[23];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 25
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "senderid", "");
                    xmlNodeField.InnerText = field[24];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 26
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "receiverid", "");
                    xmlNodeField.InnerText = field[25];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 27
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "transmissionid", "");
                    xmlNodeField.InnerText = field[26];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 28
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "maillevelcounter", "");
                    xmlNodeField.InnerText = field[27];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 29
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "transactionlevelcounter", "");
                    xmlNodeField.InnerText = field[28];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 30
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "speclevelcounter", "");
                    xmlNodeField.InnerText = field[29];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 31
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field31", "");
                    // Blocks with generic names such as field31 to field33 still copy their slot,
                    // so each of the 161 slots reaches the output even without a descriptive name.
                    // Each block reads a fixed index, so removing one drops that value without
                    // shifting the others.
                    xmlNodeField.InnerText = field[30];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 32
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field32", "");
                    xmlNodeField.InnerText = field[31];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 33
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field33", "");
                    xmlNodeField.InnerText = field[32];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 34
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownbankagreementno2", "");
                    xmlNodeField.InnerText = field[33];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 35
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownbankdivisionno2", "");
                    xmlNodeField.InnerText = field[34];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 36
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownbankgroupno", "");
                    xmlNodeField.InnerText = field[35];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 37
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownledgeraccno", "");
                    xmlNodeField.InnerText = field[36];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 38
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownname", "");
                    xmlNodeField.InnerText = field[37];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 39
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownbankregno", "");
                    xmlNodeField.InnerText = field[38];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 40
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownbankaccno", "");
                    // Positions 37 to 49 describe the own bank account: ledger account, name,
                    // registration and account numbers, IBAN, branch, SWIFT code, currency, bank
                    // name, three address lines and country code. Each is copied verbatim.
                    xmlNodeField.InnerText = field[39];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 41
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownbankiban", "");
                    xmlNodeField.InnerText = field[40];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 42
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownbankbranchno", "");
                    xmlNodeField.InnerText = field[41];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 43
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownbankswift", "");
                    xmlNodeField.InnerText = field[42];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 44
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownbankaccountcurr", "");
                    xmlNodeField.InnerText = field[43];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 45
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownbankname", "");
                    xmlNodeField.InnerText = field[44];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 46
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownbankaddress1", "");
                    xmlNodeField.InnerText = field[45];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 47
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownbankaddress2", "");
                    xmlNodeField.InnerText = field[46];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 48
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownbankaddress3", "");
                    xmlNodeField.InnerText = field[47];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 49
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "ownbankcountrycode", "");
                    xmlNodeField.InnerText = field[48];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 50
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "accountstatementno", "");
                    // accountstatementno is position 50 and is read from field[49]. The block
                    // comments count from one while the array counts from zero, so any new block
                    // has to keep that offset of one.
                    xmlNodeField.InnerText = field[49];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 51
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "receiverofmessage", "");
                    xmlNodeField.InnerText = field[50];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 52
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field52", "");
                    xmlNodeField.InnerText = field[51];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 53
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field53", "");
                    xmlNodeField.InnerText = field[52];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 54
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvend", "");
                    xmlNodeField.InnerText = field[53];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 55
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendno", "");
                    xmlNodeField.InnerText = field[54];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 56
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "bankcustno", "");
                    xmlNodeField.InnerText = field[55];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 57
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendname", "");
                    xmlNodeField.InnerText = field[56];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 58
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendaddress1", "");
                    // Positions 54 to 64 describe the customer or vendor party, 67 to 78 its bank,
                    // and 79 to 83 a correspondent bank. The address lines in each group stay
                    // separate elements and are never joined.
                    xmlNodeField.InnerText = field[57];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 59
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendaddress2", "");
                    xmlNodeField.InnerText = field[58];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 60
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendaddress3", "");
                    xmlNodeField.InnerText = field[59];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 61
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendzipcode", "");
                    xmlNodeField.InnerText = field[60];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 62
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendcity", "");
                    xmlNodeField.InnerText = field[61];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 63
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendstate", "");
                    xmlNodeField.InnerText = field[62];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 64
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvedncountrycode", "");
                    xmlNodeField.InnerText = field[63];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 65
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field65", "");
                    xmlNodeField.InnerText = field[64];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 66
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field66", "");
                    xmlNodeField.InnerText = field[65];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 67
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendbankcodetype", "");
                    xmlNodeField.InnerText = field[66];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 68
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendbankcode", "");
                    xmlNodeField.InnerText = field[67];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 69
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendbankregno", "");
                    xmlNodeField.InnerText = field[68];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 70
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendbankaccountno", "");
                    xmlNodeField.InnerText = field[69];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 71
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendbankiban", "");
                    xmlNodeField.InnerText = field[70];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 72
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendbankbranchno", "");
                    xmlNodeField.InnerText = field[71];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 73
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendbankswift", "");
                    xmlNodeField.InnerText = field[72];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 74
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendbankname", "");
                    xmlNodeField.InnerText = field[73];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 75
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendbankaddress1", "");
                    xmlNodeField.InnerText = field[74];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 76
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendbankaddress2", "");
                    xmlNodeField.InnerText = field[75];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 77
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendbankaddress3", "");
                    xmlNodeField.InnerText = field[76];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 78
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendbankcountry", "");
                    xmlNodeField.InnerText = field[77];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 79
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendcorrbankname", "");
                    xmlNodeField.InnerText = field[78];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 80
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendcorrbankaddress1", "");
                    xmlNodeField.InnerText = field[79];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 81
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendcorrbankaddress2", "");
                    xmlNodeField.InnerText = field[80];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 82
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendcorrbankaddress3", "");
                    xmlNodeField.InnerText = field[81];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 83
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "custvendcorrbankswift", "");
                    xmlNodeField.InnerText = field[82];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 84
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "paymenttemplate", "");
                    xmlNodeField.InnerText = field[83];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 85
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field85", "");
                    xmlNodeField.InnerText = field[84];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 86
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field86", "");
                    xmlNodeField.InnerText = field[85];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 87
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field87", "");
                    xmlNodeField.InnerText = field[86];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 88
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field88", "");
                    xmlNodeField.InnerText = field[87];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 89
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "datetype1", "");
                    // Positions 89 to 104 form four groups of date type, date, amount and currency
                    // code. Group k starts at position 89 + 4 × (k − 1): group 1 starts at 89
                    // (field[88]), group 4 at 101 (field[100]), and currencycode4 ends it at 104
                    // (field[103]). Dates and amounts are not parsed here, so their format is
                    // whatever the record carries.
                    xmlNodeField.InnerText = field[88];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 90
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "date1", "");
                    xmlNodeField.InnerText = field[89];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 91
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "amount1", "");
                    xmlNodeField.InnerText = field[90];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 92
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "currencycode1", "");
                    xmlNodeField.InnerText = field[91];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 93
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "datetype2", "");
                    xmlNodeField.InnerText = field[92];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 94
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "date2", "");
                    xmlNodeField.InnerText = field[93];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 95
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "amount2", "");
                    xmlNodeField.InnerText = field[94];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 96
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "currencycode2", "");
                    xmlNodeField.InnerText = field[95];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 97
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "datetype3", "");
                    xmlNodeField.InnerText = field[96];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 98
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "date3", "");
                    xmlNodeField.InnerText = field[97];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 99
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "amount3", "");
                    xmlNodeField.InnerText = field[98];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 100
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "currencycode3", "");
                    xmlNodeField.InnerText = field[99];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 101
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "datetype4", "");
                    xmlNodeField.InnerText = field[100];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 102
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "date4", "");
                    xmlNodeField.InnerText = field[101];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 103
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "amount4", "");
                    xmlNodeField.InnerText = field[102];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 104
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "currencycode4", "");
                    xmlNodeField.InnerText = field[103];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 105
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field105", "");
                    xmlNodeField.InnerText = field[104];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 106
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field106", "");
                    xmlNodeField.InnerText = field[105];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 107
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field107", "");
                    xmlNodeField.InnerText = field[106];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 108
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field108", "");
                    xmlNodeField.InnerText = field[107];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 109
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "gentransacttype", "");
                    xmlNodeField.InnerText = field[108];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 110
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "spectransacttype1", "");
                    // From position 110 the record alternates a specific transaction type and a
                    // transaction reference for six pairs. Pair k has its type at 110 + 2 × (k −
                    // 1) and its reference one position later, so pair 6 is spectransacttype6 at
                    // 120 (field[119]) and transactref6 at 121 (field[120]).
                    xmlNodeField.InnerText = field[109];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 111
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "transactref1", "");
                    xmlNodeField.InnerText = field[110];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 112
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "spectransacttype2", "");
                    xmlNodeField.InnerText = field[111];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 113
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "transactref2", "");
                    xmlNodeField.InnerText = field[112];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 114
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "spectransacttype3", "");
                    xmlNodeField.InnerText = field[113];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 115
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "transactref3", "");
                    xmlNodeField.InnerText = field[114];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 116
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "spectransacttype4", "");
                    xmlNodeField.InnerText = field[115];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 117
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "transactref4", "");
                    xmlNodeField.InnerText = field[116];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 118
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "spectransacttype5", "");
                    xmlNodeField.InnerText = field[117];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 119
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "transactref5", "");
                    xmlNodeField.InnerText = field[118];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 120
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "spectransacttype6", "");
                    xmlNodeField.InnerText = field[119];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 121
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "transactref6", "");
                    xmlNodeField.InnerText = field[120];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 122
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field122", "");
                    xmlNodeField.InnerText = field[121];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 123
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field123", "");
                    xmlNodeField.InnerText = field[122];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 124
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field124", "");
                    xmlNodeField.InnerText = field[123];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 125
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field125", "");
                    xmlNodeField.InnerText = field[124];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 126
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field126", "");
                    xmlNodeField.InnerText = field[125];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 127
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "bankperson", "");
                    // Positions 127 to 131 hold the bank contact, the bank's message, the payment
                    // creator, the creation date and the approval journal, all copied as plain
                    // text.
                    xmlNodeField.InnerText = field[126];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 128
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "messagefrombank", "");
                    xmlNodeField.InnerText = field[127];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 129
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "paymentcreator", "");
                    xmlNodeField.InnerText = field[128];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 130
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "paymentcreationdate", "");
                    xmlNodeField.InnerText = field[129];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 131
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "approvejournal", "");
                    xmlNodeField.InnerText = field[130];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 132
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "approvalperson", "");
                    // Positions 132 to 140 hold three approval triples of person, code and date.
                    // Level m starts at 132 + 3 × (m − 1), giving 135 for the second level
                    // (field[134]) and 138 for the third (field[137]).
                    xmlNodeField.InnerText = field[131];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 133
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "approvalcode", "");
                    xmlNodeField.InnerText = field[132];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 134
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "approvaldate", "");
                    xmlNodeField.InnerText = field[133];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 135
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "approval2person", "");
                    xmlNodeField.InnerText = field[134];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 136
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "approval2code", "");
                    xmlNodeField.InnerText = field[135];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 137
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "approval2date", "");
                    xmlNodeField.InnerText = field[136];
                    xmlNodeRecord.AppendChild(xmlNodeField);
                    
                    // 138
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "approval3person", "");
                    xmlNodeField.InnerText = field[137];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 139
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "approval3code", "");
                    xmlNodeField.InnerText = field[138];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 140
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "approval3date", "");
                    xmlNodeField.InnerText = field[139];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 141
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "rejectperson", "");
                    // Rejection person and date, then the attention person, occupy positions 141
                    // to 143 and are copied like the others, with no link to the approval fields
                    // above.
                    xmlNodeField.InnerText = field[140];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 142
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "rejectiondate", "");
                    xmlNodeField.InnerText = field[141];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 143
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "attperson", "");
                    xmlNodeField.InnerText = field[142];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 144
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field144", "");
                    xmlNodeField.InnerText = field[143];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 145
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field145", "");
                    xmlNodeField.InnerText = field[144];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 146
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field146", "");
                    xmlNodeField.InnerText = field[145];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 147
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field147", "");
                    xmlNodeField.InnerText = field[146];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 148
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "invoiceno", "");
                    // Invoice number, date, amount, discount and amount paid occupy positions 148
                    // to 152 as plain text. Nothing here checks that the amount paid relates to
                    // the amount and discount.
                    xmlNodeField.InnerText = field[147];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 149
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "invoicedate", "");
                    xmlNodeField.InnerText = field[148];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 150
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "invoiceamount", "");
                    xmlNodeField.InnerText = field[149];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 151
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "invoicediscount", "");
                    xmlNodeField.InnerText = field[150];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 152
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "invoiceamountpaid", "");
                    xmlNodeField.InnerText = field[151];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 153
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "shortmsgtext", "");
                    // shortmsgtext at position 153 is a single field of its own. The multi-line
                    // message text comes separately through messageLines and ends up in the
                    // message element below.
                    xmlNodeField.InnerText = field[152];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 154
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field154", "");
                    xmlNodeField.InnerText = field[153];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 155
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field155", "");
                    xmlNodeField.InnerText = field[154];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 156
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field156", "");
                    xmlNodeField.InnerText = field[155];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 157
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field157", "");
                    xmlNodeField.InnerText = field[156];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 158
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field158", "");
                    xmlNodeField.InnerText = field[157];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 159
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "field159", "");
                    xmlNodeField.InnerText = field[158];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 160
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "messagescount", "");
                    // Position 160 is copied here as text and is read again just below to decide
                    // how many message lines to emit, so this element shows the raw string that
                    // drives the message count.
                    xmlNodeField.InnerText = field[159];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // 161
                    xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "messagelength", "");
                    // messagelength is position 161, index 160, the last slot of the array. It is
                    // only copied; the message lines below are not trimmed or checked against it.
                    xmlNodeField.InnerText = field[160];
                    xmlNodeRecord.AppendChild(xmlNodeField);

                    // message lines
                    if ((field[159] != ""))
                    {
                        // int.Parse throws FormatException for text that is not a whole number,
                        // such as a value with a decimal point or letters, and that aborts the
                        // conversion. An empty field was already excluded by the check above.
                        int test = int.Parse(field[159]);
                        // A zero or negative count produces no message element at all, so a record
                        // gains a message child only when at least one line is announced.
                        if (test > 0)
                        {
                            // message lines
                            xmlNodeField = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "message", "");
                            
                            XmlNode xmlNode;
                            // Takes the first test entries of messageLines in order. With a count
                            // of 3 the message element gets three text children from
                            // messageLines[0], [1] and [2], so messageLines must be non-null and
                            // hold at least that many entries or the indexing throws.
                            for (int j = 0; j < test; j++)
                            {
                                xmlNode = xmlNodeRecord.OwnerDocument.CreateNode(XmlNodeType.Element, "text", "");
                                // Substring(0) yields a string with the same characters as the
                                // line, so each text element holds the line unchanged, escaped on
                                // output like any other text.
                                xmlNode.InnerText = messageLines[j].Substring(0);
                                xmlNodeField.AppendChild(xmlNode);
                            }

                            // The message element is appended only after its lines are filled and
                            // after all 161 field elements, so when present it is the record's
                            // last child.
                            xmlNodeRecord.AppendChild(xmlNodeField);
                        }
                    }

                    // testcount numbers records from 1 in input order, so the third data element
                    // gives testcount 3. It is derived from the loop counter, not from anything in
                    // the record.
                    XmlAttribute testcount = resultXml.CreateAttribute("testcount");
                    testcount.Value = (i + 1).ToString();
                    xmlNodeRecord.Attributes.SetNamedItem(testcount);

                    // Each record is appended to the root only when complete. If a later step
                    // throws, earlier records remain in resultXml but the current one is not
                    // added.
                    entry.AppendChild(xmlNodeRecord);
                }

            }
            // Returns true whether zero or many records were written; failures surface as
            // exceptions, not as false.
            return true;
        }

        /// <summary>
        /// Builds an outgoing package from the host's Betaling elements, shaped as result,
        /// function, body, package, with one data element per record string. Each call adds a new
        /// body under function, so passing the same resultXml again keeps earlier bodies and adds
        /// another after them.
        /// </summary>
        bool QUAMEREN.IXmlConverter.ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel, bool batch = false)
        {
            XmlNodeList xmlNodeList, xmlNodeList2;
            // Holds the payment being converted and is passed by ref to the Utility builders, so a
            // callee can replace it. The later StruktAdvis test then reads whichever node this
            // variable holds after the call.
            XmlNode xmlNodeBetaling=null;
            XmlNode xmlNodeStrukAdvisLinie;

            // record is reset to empty before each builder call and filled by ref; that string
            // then becomes the record attribute of one data element.
            string record="";
            // n counts advice lines within one payment and restarts at 0 for each payment that has
            // them.
            int j = 0, n;
            XmlNode bodyEntry, packageEntry;
            XmlAttribute attribDate, attribTime, attribName;


            DateTime thisDay = DateTime.Now;
            // Only the date part is kept, formatted as eight digits: a four-digit year, then a
            // two-digit month and a two-digit day, with no separators. The value is local time,
            // taken from DateTime.Now.
            thisDay = thisDay.Date;
            String Date = thisDay.ToString("yyyyMMdd");

            thisDay = DateTime.Now;
            // TimeOfDay is a TimeSpan, whose custom format needs the colons escaped. hh is the
            // hours component from 0 to 23, zero-padded, so ten past two in the afternoon formats
            // as 14:10:00 and nine in the morning as 09:00:00.
            String Time = thisDay.TimeOfDay.ToString(@"hh\:mm\:ss");

            // Only direct Betaling children of the root element are taken; payments nested deeper
            // are not picked up.
            xmlNodeList = paymentXml.DocumentElement.SelectNodes("Betaling");

            // With no payments the method skips everything and returns, leaving resultXml exactly
            // as the caller passed it.
            if (xmlNodeList.Count>0)
            {
                // A fresh <result> root with a function element is only created when the caller passed an empty document.
                if (resultXml.DocumentElement == null)
                {
                    resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
                    // LoadXml sets the document to the bare result and function skeleton that the
                    // selection below relies on.
                    resultXml.LoadXml("<result><function></function></result>");
                }

                // When the caller passes a document that already has a root, that root must
                // contain a function child. Otherwise this returns null and the AppendChild below
                // throws.
                XmlNode entryParent = resultXml.DocumentElement.SelectSingleNode("function");

                bodyEntry = resultXml.CreateElement("body");
                entryParent.AppendChild(bodyEntry);
                // Character codes 13 and 10 are carriage return and line feed. These text nodes
                // only put line breaks into the serialized output so each element starts on its
                // own line; they carry no data.
                bodyEntry.AppendChild(resultXml.CreateTextNode(char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10)));

                packageEntry = resultXml.CreateElement("package");

                // The package gets the date and time captured at the start of the call, so all
                // data elements written in one call share that timestamp.
                attribDate = resultXml.CreateAttribute("date");
                attribDate.Value = Date;
                packageEntry.Attributes.SetNamedItem(attribDate);

                attribTime = resultXml.CreateAttribute("time");
                attribTime.Value = Time;
                packageEntry.Attributes.SetNamedItem(attribTime);

                // The name attribute is the same fixed literal on every package.
                attribName = resultXml.CreateAttribute("name");
                attribName.Value = "From PM";
                packageEntry.Attributes.SetNamedItem(attribName);

                // The package is attached before any data is added. Data elements appended later
                // still show up because the package is already in the tree.
                bodyEntry.AppendChild(packageEntry);
                packageEntry.AppendChild(resultXml.CreateTextNode(char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10)));



                for (int i=0;i<xmlNodeList.Count;i++) 
                {
                    XmlNode xmlNodeItem = xmlNodeList.Item(i);
                    record = "";

                    xmlNodeBetaling = xmlNodeItem;

                    // SelectSingleNode returns null when a payment has no StruktAdvis element, and
                    // reading InnerText from it throws, so each Betaling is expected to carry one.
                    // A value of 0 yields exactly one data record for the payment, 1 is handled
                    // further down, and any other value yields no record.
                    if (xmlNodeBetaling.SelectSingleNode("StruktAdvis").InnerText == "0")
                    {
                        // The payment method picks the builder: the two listed codes go to
                        // CreateCheckTransfer, and every other code, including an empty one, goes
                        // to CreateTransfer. A missing Betalingsmetode element throws here, but
                        // only for payments whose StruktAdvis is 0.
                        switch (xmlNodeBetaling.SelectSingleNode("Betalingsmetode").InnerText)
                        {
                            case "STA2CQ":
                            case "STA2ICQ":
                                Utility.CreateCheckTransfer(ref record, ref xmlNodeBetaling);
                                break;
                            default:
                                Utility.CreateTransfer(ref record, ref xmlNodeBetaling);
                                break;
                        }
                        // The record string becomes the record attribute of a new data element.
                        // Attribute values are escaped on save, so quote characters inside the
                        // string survive as entity references.
                        XmlNode xmlNodeRecord = resultXml.CreateElement("data");

                        XmlAttribute attribRecord = resultXml.CreateAttribute("record");
                        attribRecord.Value = record;
                        xmlNodeRecord.Attributes.SetNamedItem(attribRecord);

                        packageEntry.AppendChild(xmlNodeRecord);
                        // A line break follows each data element, matching the breaks after the
                        // body and package openings.
                        packageEntry.AppendChild(resultXml.CreateTextNode(char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10)));

                    }

                    j++;

                    // This is tested apart from the 0 case above; the two branches never both
                    // apply because StruktAdvis holds a single value. A payment with 1 produces
                    // records only from its advice lines, none from the transfer builders.
                    if (xmlNodeBetaling.SelectSingleNode("StruktAdvis").InnerText == "1")
                    {

                        // Lines are read from StruktureretAdvis/StruktAdvisLinie beneath the
                        // payment. With none present the payment adds nothing to the package.
                        xmlNodeList2 = xmlNodeBetaling.SelectNodes("StruktureretAdvis/StruktAdvisLinie");

                        if (xmlNodeList2.Count > 0)
                        {

                            n = 0;
                            foreach (XmlNode xmlNodeItem2 in xmlNodeList2)
                            {
                                xmlNodeStrukAdvisLinie = xmlNodeItem2;
                                record = "";

                                // The 1-based line number n + 1 is passed along with the payment
                                // and the line node. With three advice lines the builder is called
                                // with 1, 2 and 3 in document order, and each call produces its
                                // own data element.
                                Utility.CreateStructAdvice(ref record, ref xmlNodeBetaling, ref xmlNodeStrukAdvisLinie, n + 1);

                                XmlNode xmlNodeRecord = resultXml.CreateElement("data");

                                XmlAttribute attribRecord = resultXml.CreateAttribute("record");
                                attribRecord.Value = record;
                                xmlNodeRecord.Attributes.SetNamedItem(attribRecord);

                                // Advice records go into the same package as the transfer records,
                                // in the order the payments and their lines appear.
                                packageEntry.AppendChild(xmlNodeRecord);

                                packageEntry.AppendChild(resultXml.CreateTextNode(char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10)));
                                // n advances only after the record is stored, so the number passed
                                // above stays in step with the data elements written for this
                                // payment.
                                n++;
                            }
                        }
                    }

                }

            }


            // The method returns true whenever it finishes, so an empty payment list and a full
            // package look the same to the caller, who has to inspect resultXml to tell them
            // apart.
            return true;



        }
    }
}
