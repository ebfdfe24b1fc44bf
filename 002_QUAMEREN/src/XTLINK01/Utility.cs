/*
 * Turns one XML payment node into a single text record of comma-separated fields, each wrapped in
 * double quotes, and splits such a record back into string arrays. Three builder methods each
 * rebuild the caller's string through its ref parameter. They read named child elements of objNode
 * and append them in a fixed order, so all three yield the same positions: 147 fields, then one
 * field per free-text line, then three closing fields. The builders differ in how they fill the
 * sender account fields, the advice code, the invoice fields and a few single slots. ParseXT walks
 * a record of that quoted form one character at a time and stores each field by index. Once field
 * 159 supplies a count, it diverts later fields into a new message array.
 */
using System;
using System.Linq;
using System.Xml;

namespace XTLINK01
{
    /// <summary>
    /// Holds only static methods and no fields, so each call depends only on its arguments and no
    /// call order is needed between them.
    /// </summary>
    class Utility
    {

        /// <summary>
        /// Replaces strBetaling with one record built from objNode; whatever the string held before
        /// is dropped at the first assignment. Each SelectSingleNode call names a direct child
        /// element. Because XmlNode.SelectSingleNode returns null when nothing matches, a missing
        /// child throws NullReferenceException on InnerText. Since strBetaling is passed by ref,
        /// the caller then keeps a partly built record. Values are inserted with no escaping, so a
        /// double quote inside a value lands in the record as a bare quote.
        /// </summary>
        internal static void CreateCheckTransfer(ref string strBetaling, ref System.Xml.XmlNode objNode)
        {
            // strT is a single double-quote character and strDelim is a comma followed by one.
            // Each field after the first is appended as strDelim + value + strT, so the record
            // reads "BANKING","x","y" with every field fully quoted. ParseXT ends fields on that
            // same quote-comma-quote sequence.
            string strDelim = "," + (char.ConvertFromUtf32(34));
            string strT = char.ConvertFromUtf32(34);
            // Stays empty; it is only the base string that PadRight extends with spaces in the
            // text-line loop.
            string strAdviceText = "";

            // Fields are numbered from 0 starting with this BANKING tag, and the comments below
            // use that numbering. The other two builders open the record the same way.
            strBetaling = strT + "BANKING" + strT;
            // Lookups are relative to objNode and match element names case-sensitively, as XML
            // names are, so a child spelled with different case counts as missing.
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbanklandekode").InnerText + strT;
            // Field 2 is a fixed literal, written identically by all three builders.
            strBetaling = strBetaling + strDelim + "AMC00002" + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankerpkode").InnerText + strT;
            // UnikRegnskabsKode and TekniskReference are joined with no separator into field 4.
            // The same joined value is written again at fields 9, 33, 34 and 35, so both elements
            // are read five times per record.
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("UnikRegnskabsKode").InnerText + objNode.SelectSingleNode("TekniskReference").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Firmanavn").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsendercvrnr").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Altafsendercvrnr").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("KvitteringsAnmodning").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("UnikRegnskabsKode").InnerText + objNode.SelectSingleNode("TekniskReference").InnerText + strT;
            // Empty fields are still written as a quoted empty string, so each position keeps its
            // place. Dropping any of these lines would shift every later field by one and break
            // readers that go by position.
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Betalingsmetode").InnerText + strT;
            // Fields 12 and 13 are both the literal 2, and field 16 below is the literal 1.
            // CreateStructAdvice writes its SpecNumber argument into that field-16 slot instead.
            strBetaling = strBetaling + strDelim + "2" + strT;
            strBetaling = strBetaling + strDelim + "2" + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Betalingsnummer").InnerText + strT;
            strBetaling = strBetaling + strDelim + "1" + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Betalingsdato").InnerText + strT;
            // Belob and Valutakode are copied as plain text, with no number or currency
            // formatting, so the XML must already hold them in the form the record needs.
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Belob").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Valutakode").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT; // Kursdato
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderreference").InnerText + strT;
            strBetaling = strBetaling + strDelim + "0" + strT; // Dækningskode
            strBetaling = strBetaling + strDelim + strT; // Dækningstekst
            strBetaling = strBetaling + strDelim + strT; // OrdreNr
            strBetaling = strBetaling + strDelim + strT; // OrdreDato
            // Afsenderbankregnr and Afsenderbankkontonr are joined into one value at field 29, and
            // the line above leaves field 28 empty. The other builders write these two values into
            // fields 28 and 29 separately, or in CreateTransfer leave 28 empty and put
            // Afsenderbankiban in 29, so every variant still has three fields from 28 to 30.
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strT; 
            strBetaling = strBetaling + strDelim + strT; // Afsenderbankleveranceident
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankswift").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankvaluta").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("UnikRegnskabsKode").InnerText + objNode.SelectSingleNode("TekniskReference").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("UnikRegnskabsKode").InnerText + objNode.SelectSingleNode("TekniskReference").InnerText + strT;  // Afsenderdebitornr
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("UnikRegnskabsKode").InnerText + objNode.SelectSingleNode("TekniskReference").InnerText + strT;  // for ejendomsformål
            // Seriebetaling
            strBetaling = strBetaling + strDelim + strT;  // Bankmeddelelse
            // Betalingsmodtager
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagererpnummer").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankkode").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbanknummer").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankregnr").InnerText + strT;
            // Exactly one of Kreditornummer or Modtagerbankkontonr fills field 41, so the field
            // count stays fixed either way. Kreditornummer is always read and must exist even when
            // empty. Modtagerbankkontonr is read only when Kreditornummer is empty.
            if (objNode.SelectSingleNode("Kreditornummer").InnerText != "")
            {
                strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kreditornummer").InnerText + strT;
            }
            else
            {
                strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText + strT;
            }

            strBetaling = strBetaling + strDelim + strT; // Bankkontokode
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankswift").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbanknavn").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankadresse").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankadresse2").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankadresse3").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbanklandekode").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbanktype
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbankkategorikode
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbankrapporteringskategorikode
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbankrelation
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbanksondringskode
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbankoplysning
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbankbetalingsident
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagernavn").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtageradresse").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtageradresse2").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtageradresse3").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerpostnr").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerby").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerstat").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerlandekode").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT;  // Modtagerpostboks
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kanal").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Debitoridentifikation").InnerText + strT;
            // Kanal2 fills field 68 only in this method; CreateTransfer and CreateStructAdvice
            // leave the same field empty.
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kanal2").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT; // Kanalhandling
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderkundenummer").InnerText + strT;
            // Dokumentreference goes into field 73 here and again into field 132 further down.
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Dokumentreference").InnerText + strT;
            // Faktura
            strBetaling = strBetaling + strDelim + strT;  // Bilarkivnr
            strBetaling = strBetaling + strDelim + strT; // Fakturadato
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kategorikode").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Suppanmeldelse1").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Indforsel").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT; // BeslagHaendelse
            strBetaling = strBetaling + strDelim + strT; // CVrapPPL
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Adresseinformation").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsender1").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsender2").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsender3").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsender4").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderpostnr").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderby").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderstat").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderlandekode").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT; // Afsenderpostboks
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kurstype").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kurs").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kursaftalenummer").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Fremtidigkurs").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Fremtidigkursaftalenummer").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT; // Faktorarkivnr
            strBetaling = strBetaling + strDelim + strT; // Faktorsagsident
            strBetaling = strBetaling + strDelim + strT; // Kursnr
            strBetaling = strBetaling + strDelim + strT; // Kursskilt
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Bankmeddelelse1").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Bankmeddelelse2").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Omkostningskode1").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Omkostningskode2").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Gebyrkontonr").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT; // Kreditvalutakode
            strBetaling = strBetaling + strDelim + strT; // AfsenderbankPSPrefnr
            strBetaling = strBetaling + strDelim + strT; // ModtagerbankPSPrefnr
            strBetaling = strBetaling + strDelim + strT; // DDebPragistreringsident
            strBetaling = strBetaling + strDelim + strT; // DDebGebyrident
            strBetaling = strBetaling + strDelim + strT; // DDebKoncerninterntident
            strBetaling = strBetaling + strDelim + strT; // AMCident
            strBetaling = strBetaling + strDelim + strT; // SendingaktoersCVReaki
            strBetaling = strBetaling + strDelim + strT; // ModtagerACIident
            strBetaling = strBetaling + strDelim + strT; // Valutanettoident
            strBetaling = strBetaling + strDelim + strT; // Meddelelsestekst
            strBetaling = strBetaling + strDelim + strT; // Modtagerbankoplys
            strBetaling = strBetaling + strDelim + strT; // Bankkontokode
            strBetaling = strBetaling + strDelim + strT; // AfsenderbankPSPrefnr
            strBetaling = strBetaling + strDelim + strT; // ModtagerrbankPSPrefnr
            strBetaling = strBetaling + strDelim + strT; // DDebPragistreringsident
            strBetaling = strBetaling + strDelim + strT; // DDebGebyrident
            strBetaling = strBetaling + strDelim + strT; // DDebKoncerninterntident
            strBetaling = strBetaling + strDelim + strT; // Kursnr
            strBetaling = strBetaling + strDelim + strT; // Kursskilt
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            // Fields 132 to 136 carry invoice data read from objNode. CreateTransfer leaves these
            // five positions empty, and CreateStructAdvice fills them from its SAnode argument.
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Dokumentreference").InnerText + strT; // Faktura
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Dokumentdato").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Fakturabelob").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Fakturarabatbelob").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Fakturadelbelob").InnerText + strT;
            // SelectNodes returns the Tekst children of Advisering in document order. Advisering
            // itself must exist, or the chained call throws before any text line is counted.
            XmlNodeList xl_nodes = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            // Here the advice code in field 137 depends only on whether text lines exist: any
            // number of lines gives 8, none gives 0. StruktAdvis and Modtagerreference play no
            // part in this method's choice.
            if (xl_nodes.Count > 0)
            {
                strBetaling = strBetaling + strDelim + "8" + strT;   // Adviseringsident  0 = ingen advisering 8 = Netavis
            }
            else
            {
                strBetaling = strBetaling + strDelim + "0" + strT;   // Adviseringsident
            }
            strBetaling = strBetaling + strDelim + strT; // AutoStornerForvFra
            strBetaling = strBetaling + strDelim + strT; // Ferieengangdato
            strBetaling = strBetaling + strDelim + strT; // Faktorselsktype
            strBetaling = strBetaling + strDelim + strT; // Faktkursbestemmelsestidspkt
            strBetaling = strBetaling + strDelim + strT; // FaktRemisionskonto
            strBetaling = strBetaling + strDelim + strT; // Bredbbåndsreference
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerreference").InnerText + strT;
            // Field 145 holds the number of text lines, which tells a reader how many extra fields
            // follow field 146. With no lines the record ends at field 149, making 150 fields in
            // all. With 3 lines it ends at field 152.
            strBetaling = strBetaling + strDelim+  xl_nodes.Count.ToString() + strT; // Antallinier
            // Field 146 states the line width. The literal 35 here and the 35 in the padding below
            // express the same width and have to agree.
            strBetaling = strBetaling + strDelim + "35" + strT;  // Antalltegnilinie
            XmlNode objXlNode;
            if (xl_nodes.Count > 0)
            {
                // One extra field per text line, so the record length varies with the number of
                // lines. Each line is padded with spaces to exactly 35 characters, e.g. a
                // 10-character text gets 25 spaces. A text longer than 35 characters gets no
                // padding and is sent as it is.
                for (int i = 0; (i < xl_nodes.Count); i++)
                {
                    objXlNode = xl_nodes.Item(i);
                    // Math.Max keeps the pad width at zero or more, because String.PadRight throws
                    // ArgumentOutOfRangeException for a negative width. Starting from the empty
                    // strAdviceText, PadRight yields exactly that many spaces. Example: a
                    // 40-character text gives Max(0, 35 - 40) = 0 spaces.
                    strBetaling = strBetaling + strDelim + objXlNode.InnerText + strAdviceText.PadRight(Math.Max(0, 35 - objXlNode.InnerText.Length), ' ') + strT;
                }
            }
            // Testindikator follows the lines, so with n text lines it sits at field 147 + n. The
            // two fields after it are fixed literals that close every record in all three
            // builders.
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Testindikator").InnerText + strT;
            strBetaling = strBetaling + strDelim + "Dynamics NAV" + strT;
            // This is the last field. No trailing comma or line ending is added, so separating
            // records is left to the caller.
            strBetaling = strBetaling + strDelim + "AMCENDREC" + strT;

        }
        /// <summary>
        /// Builds the same field layout as CreateCheckTransfer and likewise replaces strBetaling,
        /// but several fields differ. It picks the sender account fields from Afsenderbankcentral
        /// and Betmetodekode. It leaves field 68 and the five invoice fields empty and writes Brev
        /// at field 139. It also lets a non-empty Modtagerreference raise the advice code to 8.
        /// </summary>
        internal static void CreateTransfer(ref string strBetaling, ref System.Xml.XmlNode objNode)
        {
            // strDiner receives Betmetodekode and strMetode the marker found in
            // Afsenderbankcentral. strMetode stays empty when neither marker is present, which
            // sends the switch below to its default.
            string strDiner = "";
            string strMetode = "";
            string strDelim = "," + (char.ConvertFromUtf32(34));
            string strT = char.ConvertFromUtf32(34);

            // Stays empty; it is only the base string for the space padding of text lines.
            string strAdviceText = "";


            strBetaling = strT + "BANKING" + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbanklandekode").InnerText + strT;
            strBetaling = strBetaling + strDelim + "AMC00002" + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankerpkode").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("UnikRegnskabsKode").InnerText + objNode.SelectSingleNode("TekniskReference").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Firmanavn").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsendercvrnr").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Altafsendercvrnr").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("KvitteringsAnmodning").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("UnikRegnskabsKode").InnerText + objNode.SelectSingleNode("TekniskReference").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Betalingsmetode").InnerText + strT;
            strBetaling = strBetaling + strDelim + "2" + strT;
            strBetaling = strBetaling + strDelim + "2" + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Betalingsnummer").InnerText + strT;
            strBetaling = strBetaling + strDelim + "1" + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Betalingsdato").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Belob").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Valutakode").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT; // Kursdato
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderreference").InnerText + strT;
            strBetaling = strBetaling + strDelim + "0" + strT; // Dækningskode
            strBetaling = strBetaling + strDelim + strT; // Dækningstekst
            strBetaling = strBetaling + strDelim + strT; // OrdreNr

            // Betmetodekode is read for every record, even when the default branch never uses it,
            // so the element must always exist.
            strDiner = objNode.SelectSingleNode("Betmetodekode").InnerText;
            // String.Contains is an ordinal, case-sensitive substring test, so "-db" does not
            // match. Both tests always run, so when the text holds both markers the later -ND test
            // wins: "X-DB-ND" yields ND.
            if (objNode.SelectSingleNode("Afsenderbankcentral").InnerText.Contains("-DB"))
                strMetode = "DB";
            if (objNode.SelectSingleNode("Afsenderbankcentral").InnerText.Contains("-ND"))
                strMetode = "ND";
            // Each branch writes exactly two fields, 28 and 29, so everything after the switch
            // keeps the same index whichever path runs.
            switch (strMetode)
              {
                case "DB":
                    // The non-short-circuit | and & operators evaluate every comparison, so
                    // Afsenderbankiban is read for every DB record and must exist. The
                    // Afsenderbankiban form is used only when strDiner equals one of the six
                    // listed codes and Afsenderbankiban is non-empty. For example, 1211200 with a
                    // non-empty Afsenderbankiban gives an empty field 28 and that value in field
                    // 29. The same code with an empty Afsenderbankiban falls back to
                    // Afsenderbankregnr and Afsenderbankkontonr.
                    if ((strDiner == "1211100" | strDiner == "1211200"  | strDiner == "1211300" |
                        strDiner == "1252500" | strDiner == "1252600" | strDiner == "1252650") & !(objNode.SelectSingleNode("Afsenderbankiban").InnerText == ""))
                    {
                        // An empty field is written first so Afsenderbankiban lands at field 29,
                        // the slot Afsenderbankkontonr takes in the other branch; both branches
                        // write two fields.
                        strBetaling = strBetaling + strDelim + strT; // Afsenderbankleveranceident
                        strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankiban").InnerText + strT;
                    }
                    else
                     {
                        // This fallback writes the same two fields as the default branch and as
                        // CreateStructAdvice.
                        strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankregnr").InnerText + strT;
                        strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strT;
                     }
                     break;
                case "ND":
                    // Same rule as the DB case, with its own list of ten codes. Afsenderbankiban
                    // is again read for every ND record because & and | do not short-circuit.
                    if ((strDiner == "1210800" | strDiner == "1210850" |  strDiner == "1210900"   | strDiner == "1210950" |
                            strDiner == "1210975" | strDiner == "1251200" | strDiner == "1251300" | strDiner == "1251500" |
                            strDiner == "1251600" | strDiner == "1251610") & !(objNode.SelectSingleNode("Afsenderbankiban").InnerText == ""))
                     {
                        strBetaling = strBetaling + strDelim + strT; // Afsenderbankleveranceident
                        strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankiban").InnerText + strT;
                     }
                     else
                     {
                        strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankregnr").InnerText + strT;
                        strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strT;
                     }
                     break;
                // Without a marker the two plain fields are written, and Afsenderbankiban is not
                // read.
                default:
                     strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankregnr").InnerText + strT;
                     strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strT;
                     break;
            }

            // This is field 30. It follows the two fields from the switch, so all three paths
            // reach field 31 with the same count.
            strBetaling = strBetaling + strDelim + strT; // Afsenderbankleveranceident
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankswift").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankvaluta").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("UnikRegnskabsKode").InnerText + objNode.SelectSingleNode("TekniskReference").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("UnikRegnskabsKode").InnerText + objNode.SelectSingleNode("TekniskReference").InnerText + strT;  // Afsenderdebitornr
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("UnikRegnskabsKode").InnerText + objNode.SelectSingleNode("TekniskReference").InnerText + strT;  // for ejendomsformål
            // Seriebetaling
            strBetaling = strBetaling + strDelim + strT;  // Bankmeddelelse
            // Betalingsmodtager
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagererpnummer").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankkode").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbanknummer").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankregnr").InnerText + strT;
            if (objNode.SelectSingleNode("Kreditornummer").InnerText != "")
            {
                strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kreditornummer").InnerText + strT;
            }
            else
            {
                strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText + strT;
            }

            strBetaling = strBetaling + strDelim + strT; // Bankkontokode
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankswift").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbanknavn").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankadresse").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankadresse2").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankadresse3").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbanklandekode").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbanktype
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbankkategorikode
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbankrapporteringskategorikode
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbankrelation
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbanksondringskode
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbankoplysning
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbankbetalingsident
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagernavn").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtageradresse").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtageradresse2").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtageradresse3").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerpostnr").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerby").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerstat").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerlandekode").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT;  // Modtagerpostboks
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kanal").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Debitoridentifikation").InnerText + strT;
            // Field 68 stays empty here, where CreateCheckTransfer writes Kanal2.
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT; // Kanalhandling
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderkundenummer").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Dokumentreference").InnerText + strT;
            // Faktura
            strBetaling = strBetaling + strDelim + strT;  // Bilarkivnr
            strBetaling = strBetaling + strDelim + strT; // Fakturadato
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kategorikode").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Suppanmeldelse1").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Indforsel").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT; // BeslagHaendelse
            strBetaling = strBetaling + strDelim + strT; // CVrapPPL
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Adresseinformation").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsender1").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsender2").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsender3").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsender4").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderpostnr").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderby").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderstat").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderlandekode").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT; // Afsenderpostboks
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kurstype").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kurs").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kursaftalenummer").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Fremtidigkurs").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Fremtidigkursaftalenummer").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT; // Faktorarkivnr
            strBetaling = strBetaling + strDelim + strT; // Faktorsagsident
            strBetaling = strBetaling + strDelim + strT; // Kursnr
            strBetaling = strBetaling + strDelim + strT; // Kursskilt
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Bankmeddelelse1").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Bankmeddelelse2").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Omkostningskode1").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Omkostningskode2").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Gebyrkontonr").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT; // Kreditvalutakode
            strBetaling = strBetaling + strDelim + strT; // AfsenderbankPSPrefnr
            strBetaling = strBetaling + strDelim + strT; // ModtagerbankPSPrefnr
            strBetaling = strBetaling + strDelim + strT; // DDebPragistreringsident
            strBetaling = strBetaling + strDelim + strT; // DDebGebyrident
            strBetaling = strBetaling + strDelim + strT; // DDebKoncerninterntident
            strBetaling = strBetaling + strDelim + strT; // AMCident
            strBetaling = strBetaling + strDelim + strT; // SendingaktoersCVReaki
            strBetaling = strBetaling + strDelim + strT; // ModtagerACIident
            strBetaling = strBetaling + strDelim + strT; // Valutanettoident
            strBetaling = strBetaling + strDelim + strT; // Meddelelsestekst
            strBetaling = strBetaling + strDelim + strT; // Modtagerbankoplys
            strBetaling = strBetaling + strDelim + strT; // Bankkontokode
            strBetaling = strBetaling + strDelim + strT; // AfsenderbankPSPrefnr
            strBetaling = strBetaling + strDelim + strT; // ModtagerrbankPSPrefnr
            strBetaling = strBetaling + strDelim + strT; // DDebPragistreringsident
            strBetaling = strBetaling + strDelim + strT; // DDebGebyrident
            strBetaling = strBetaling + strDelim + strT; // DDebKoncerninterntident
            strBetaling = strBetaling + strDelim + strT; // Kursnr
            strBetaling = strBetaling + strDelim + strT; // Kursskilt
            // With the empty fields before it, this run leaves fields 125 to 136 empty. In the
            // other two builders the same span holds seven empty fields followed by five invoice
            // fields.
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            // Advisering must exist even when it has no Tekst children, since SelectNodes is
            // called on it directly.
            XmlNodeList xl_nodes = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            // The advice code is chosen in this order: text lines or a non-empty Modtagerreference
            // give 8; otherwise StruktAdvis equal to exactly "1" gives 1; anything else gives 0.
            // Example: no lines, Modtagerreference "R1" and StruktAdvis "1" still give 8. Because
            // | does not short-circuit, Modtagerreference is read even when lines exist, while
            // StruktAdvis is read only when that first test fails.
            if (xl_nodes.Count > 0 | !(objNode.SelectSingleNode("Modtagerreference").InnerText == ""))
            {
                strBetaling = strBetaling + strDelim + "8" + strT;   // Adviseringsident  0 = ingen advisering 8 = Netavis  
            }
            else if (objNode.SelectSingleNode("StruktAdvis").InnerText == "1")
             {
                strBetaling = strBetaling + strDelim + "1" + strT; 
             }
            else
              {
                strBetaling = strBetaling + strDelim + "0" + strT;   // Adviseringsident
              }

             strBetaling = strBetaling + strDelim + strT; // AutoStornerForvFra
             // Brev fills field 139, the slot CreateCheckTransfer leaves empty; CreateStructAdvice
             // writes it in the same place.
             strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Brev").InnerText + strT; // Ferieengangdato
             strBetaling = strBetaling + strDelim + strT; // Faktorselsktype
             strBetaling = strBetaling + strDelim + strT; // Faktkursbestemmelsestidspkt
             strBetaling = strBetaling + strDelim + strT; // FaktRemisionskonto
             strBetaling = strBetaling + strDelim + strT; // Bredbbåndsreference
             strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerreference").InnerText + strT;
             // This count covers only Tekst lines. A non-empty Modtagerreference can set the
             // advice code to 8 while field 145 is 0 and no line fields follow.
             strBetaling = strBetaling + strDelim + xl_nodes.Count.ToString() + strT; // Antallinier
             strBetaling = strBetaling + strDelim + "35" + strT;  // Antalltegnilinie
             XmlNode objXlNode;
             if (xl_nodes.Count > 0)
            {
                // Each line is padded to 35 characters, as in CreateCheckTransfer. A line longer
                // than 35 characters gets no padding.
                for (int i = 0; (i < xl_nodes.Count); i++)
                {
                    objXlNode = xl_nodes.Item(i);
                    // The same padding rule as in CreateCheckTransfer applies. Each Tekst child
                    // adds one field, so Testindikator moves to field 147 + n.
                    strBetaling = strBetaling + strDelim + objXlNode.InnerText + strAdviceText.PadRight(Math.Max(0, 35 - objXlNode.InnerText.Length), ' ') + strT;
                }
            }
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Testindikator").InnerText + strT;
            strBetaling = strBetaling + strDelim + "Dynamics NAV" + strT;
            strBetaling = strBetaling + strDelim + "AMCENDREC" + strT;

        }
        /// <summary>
        /// Builds the shared layout for one invoice entry. Header and party data come from objNode,
        /// fields 132 to 136 come from SAnode, and field 16 comes from SpecNumber. The sender
        /// account is always the two plain fields, Brev fills field 139, and the advice code
        /// ignores Modtagerreference. strBetaling is replaced on each call, so a caller producing
        /// several entries must take each record before the next call.
        /// </summary>
        internal static void CreateStructAdvice(ref string strBetaling, ref System.Xml.XmlNode objNode, ref System.Xml.XmlNode SAnode, int SpecNumber)
        {
            string strDelim = "," + (char.ConvertFromUtf32(34));
            string strT = char.ConvertFromUtf32(34);
            // Empty base for the space padding in the text-line loop.
            string strAdviceText = "";

            strBetaling = strT + "BANKING" + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbanklandekode").InnerText + strT;
            strBetaling = strBetaling + strDelim + "AMC00002" + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankerpkode").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("UnikRegnskabsKode").InnerText + objNode.SelectSingleNode("TekniskReference").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Firmanavn").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsendercvrnr").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Altafsendercvrnr").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("KvitteringsAnmodning").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("UnikRegnskabsKode").InnerText + objNode.SelectSingleNode("TekniskReference").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Betalingsmetode").InnerText + strT;
            strBetaling = strBetaling + strDelim + "2" + strT;
            strBetaling = strBetaling + strDelim + "2" + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Betalingsnummer").InnerText + strT;
            // SpecNumber goes in as its decimal text where the other builders write the literal 1;
            // for example, 3 becomes "3".
            strBetaling = strBetaling + strDelim + SpecNumber.ToString() + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Betalingsdato").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Belob").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Valutakode").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT; // Kursdato
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderreference").InnerText + strT;
            strBetaling = strBetaling + strDelim + "0" + strT; // Dækningskode
            strBetaling = strBetaling + strDelim + strT; // Dækningstekst
            strBetaling = strBetaling + strDelim + strT; // OrdreNr
            // Fields 28 and 29 always take the plain form here; Afsenderbankcentral, Betmetodekode
            // and Afsenderbankiban are never read in this method.
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankregnr").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT; // Afsenderbankleveranceident
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankswift").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderbankvaluta").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("UnikRegnskabsKode").InnerText + objNode.SelectSingleNode("TekniskReference").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("UnikRegnskabsKode").InnerText + objNode.SelectSingleNode("TekniskReference").InnerText + strT;  // Afsenderdebitornr
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("UnikRegnskabsKode").InnerText + objNode.SelectSingleNode("TekniskReference").InnerText + strT;  // for ejendomsformål
            // Seriebetaling
            strBetaling = strBetaling + strDelim + strT;  // Bankmeddelelse
            // Betalingsmodtager
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagererpnummer").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankkode").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbanknummer").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankregnr").InnerText + strT;
            if (objNode.SelectSingleNode("Kreditornummer").InnerText != "")
            {
                strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kreditornummer").InnerText + strT;
            }
            else
            {
                strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText + strT;
            }

            strBetaling = strBetaling + strDelim + strT; // Bankkontokode
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankswift").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbanknavn").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankadresse").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankadresse2").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbankadresse3").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerbanklandekode").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbanktype
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbankkategorikode
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbankrapporteringskategorikode
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbankrelation
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbanksondringskode
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbankoplysning
            strBetaling = strBetaling + strDelim + strT;  // Modtagerbankbetalingsident
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagernavn").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtageradresse").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtageradresse2").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtageradresse3").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerpostnr").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerby").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerstat").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerlandekode").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT;  // Modtagerpostboks
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kanal").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Debitoridentifikation").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT; // Kanalhandling
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderkundenummer").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Dokumentreference").InnerText + strT;
            // Faktura
            strBetaling = strBetaling + strDelim + strT;  // Bilarkivnr
            strBetaling = strBetaling + strDelim + strT; // Fakturadato
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kategorikode").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Suppanmeldelse1").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Indforsel").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT; // BeslagHaendelse
            strBetaling = strBetaling + strDelim + strT; // CVrapPPL
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Adresseinformation").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsender1").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsender2").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsender3").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsender4").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderpostnr").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderby").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderstat").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Afsenderlandekode").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT; // Afsenderpostboks
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kurstype").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kurs").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Kursaftalenummer").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Fremtidigkurs").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Fremtidigkursaftalenummer").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT; // Faktorarkivnr
            strBetaling = strBetaling + strDelim + strT; // Faktorsagsident
            strBetaling = strBetaling + strDelim + strT; // Kursnr
            strBetaling = strBetaling + strDelim + strT; // Kursskilt
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Bankmeddelelse1").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Bankmeddelelse2").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Omkostningskode1").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Omkostningskode2").InnerText + strT;
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Gebyrkontonr").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT; // Kreditvalutakode
            strBetaling = strBetaling + strDelim + strT; // AfsenderbankPSPrefnr
            strBetaling = strBetaling + strDelim + strT; // ModtagerbankPSPrefnr
            strBetaling = strBetaling + strDelim + strT; // DDebPragistreringsident
            strBetaling = strBetaling + strDelim + strT; // DDebGebyrident
            strBetaling = strBetaling + strDelim + strT; // DDebKoncerninterntident
            strBetaling = strBetaling + strDelim + strT; // AMCident
            strBetaling = strBetaling + strDelim + strT; // SendingaktoersCVReaki
            strBetaling = strBetaling + strDelim + strT; // ModtagerACIident
            strBetaling = strBetaling + strDelim + strT; // Valutanettoident
            strBetaling = strBetaling + strDelim + strT; // Meddelelsestekst
            strBetaling = strBetaling + strDelim + strT; // Modtagerbankoplys
            strBetaling = strBetaling + strDelim + strT; // Bankkontokode
            strBetaling = strBetaling + strDelim + strT; // AfsenderbankPSPrefnr
            strBetaling = strBetaling + strDelim + strT; // ModtagerrbankPSPrefnr
            strBetaling = strBetaling + strDelim + strT; // DDebPragistreringsident
            strBetaling = strBetaling + strDelim + strT; // DDebGebyrident
            strBetaling = strBetaling + strDelim + strT; // DDebKoncerninterntident
            strBetaling = strBetaling + strDelim + strT; // Kursnr
            strBetaling = strBetaling + strDelim + strT; // Kursskilt
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + strT;
            // Invoice fields start at 132 and are read from SAnode, which must carry SAFakturaNr,
            // SAFakturaDato and SAFakturaBelob.
            strBetaling = strBetaling + strDelim + SAnode.SelectSingleNode("SAFakturaNr").InnerText + strT; // Faktura
            // SAFakturaDato is cut at character positions 6-7, 4-5 and 2-3 and joined with
            // hyphens, and positions 0-1 are dropped. Example: "12345678" becomes "78-56-34". The
            // text needs at least 8 characters, or Substring throws ArgumentOutOfRangeException.
            // The element is looked up three times.
            strBetaling = strBetaling + strDelim + SAnode.SelectSingleNode("SAFakturaDato").InnerText.Substring(6, 2) + "-" + SAnode.SelectSingleNode("SAFakturaDato").InnerText.Substring(4, 2) + "-" + SAnode.SelectSingleNode("SAFakturaDato").InnerText.Substring(2, 2) + strT;
            // SAFakturaBelob is written at field 134 and again at field 136, and field 135 between
            // them stays empty.
            strBetaling = strBetaling + strDelim + SAnode.SelectSingleNode("SAFakturaBelob").InnerText + strT;
            strBetaling = strBetaling + strDelim + strT;
            strBetaling = strBetaling + strDelim + SAnode.SelectSingleNode("SAFakturaBelob").InnerText + strT;
            XmlNodeList xl_nodes = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            // Here the advice code is 8 with text lines, else 1 when StruktAdvis is exactly "1",
            // else 0. Unlike CreateTransfer, Modtagerreference does not affect it.
            if (xl_nodes.Count > 0)
            {
                strBetaling = strBetaling + strDelim + "8" + strT;   // Adviseringsident  0 = ingen advisering 8 = Netavis  
            }
            else if (objNode.SelectSingleNode("StruktAdvis").InnerText == "1")
            {
                strBetaling = strBetaling + strDelim + "1" + strT;
            }
            else
            {
                strBetaling = strBetaling + strDelim + "0" + strT;   // Adviseringsident
            }
            strBetaling = strBetaling + strDelim + strT; // AutoStornerForvFra
            // Brev fills field 139, the same slot as in CreateTransfer.
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Brev").InnerText + strT; // Ferieengangdato
            strBetaling = strBetaling + strDelim + strT; // Faktorselsktype
            strBetaling = strBetaling + strDelim + strT; // Faktkursbestemmelsestidspkt
            strBetaling = strBetaling + strDelim + strT; // FaktRemisionskonto
            strBetaling = strBetaling + strDelim + strT; // Bredbbåndsreference
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Modtagerreference").InnerText + strT;
            // Counts only the Tekst children of objNode's Advisering; SAnode adds no text lines.
            strBetaling = strBetaling + strDelim + xl_nodes.Count.ToString() + strT; // Antallinier
            strBetaling = strBetaling + strDelim + "35" + strT;  // Antalltegnilinie
            XmlNode objXlNode;
            if (xl_nodes.Count > 0)
            {
                // The same 35-character padding rule applies. Over-long lines get no padding.
                for (int i = 0; (i < xl_nodes.Count); i++)
                {
                    objXlNode = xl_nodes.Item(i);
                    // Padding is the same as in the other two builders, and each Tekst child adds
                    // one field before Testindikator.
                    strBetaling = strBetaling + strDelim + objXlNode.InnerText + strAdviceText.PadRight(Math.Max(0, 35 - objXlNode.InnerText.Length), ' ') + strT;
                }
            }
            strBetaling = strBetaling + strDelim + objNode.SelectSingleNode("Testindikator").InnerText + strT;
            strBetaling = strBetaling + strDelim + "Dynamics NAV" + strT;
            strBetaling = strBetaling + strDelim + "AMCENDREC" + strT;

        }
        /// <summary>
        /// Splits one quoted record and returns the index of the last field it stored, not a count.
        /// A record of N fields read to the end returns N - 1, and an empty strSource returns 0
        /// with nothing written. Each field must start with one character the parser can drop,
        /// normally the opening quote, and fields must be joined by quote-comma-quote. strTarget
        /// must be allocated by the caller. Slots past the last field read keep whatever they held
        /// before.
        /// </summary>
        internal static int ParseXT(string strSource, string strParseChar, ref string[] strTarget, ref string[] strMsg)
        {
            // intIndex starts at -1 so the first increment gives field 0. intSwitch is set to 1 to
            // end the inner loop for the current field.
            int intIndex = -1; int intSwitch = 0;
            string strCurrent = "";
            string strLast = "";
            string strSeparator = "";
            // intMeldlang stays 0 until field 159 is parsed. It both turns on routing into strMsg
            // and widens the outer loop's limit.
            int intMeldlang = 0;
            // Any array the caller passed in strMsg is dropped. It stays null unless field 159
            // holds a positive number.
            strMsg = null;
            do
            {
                strCurrent = "";
                intSwitch = 0;
                intIndex = intIndex + 1;
                strSeparator = "";
                // An empty source can reach this test only on the first pass, because the outer
                // loop condition already stops once strSource is empty. An empty input therefore
                // returns 0.
                if (strSource == "") { return intIndex; } //end
                // The first character of each field is dropped without being checked. In a
                // well-formed record it is the opening quote, left in front by the two-character
                // skip at the end of the previous field. A record that does not start with a quote
                // loses its first real character.
                strLast = strSource.Substring(0, 1);
                strSource = strSource.Substring(1);
                do
                {
                    // Running out of input ends the field. This is how a final field ends when it
                    // has no closing quote.
                    if (strSource == "")
                    {
                        intSwitch = 1;
                    }
                    else
                    {
                        strLast = strSource.Substring(0, 1);
                        // A quote ends the field only at a quote-comma-quote sequence or near the
                        // end of input. A lone quote inside a value, as in a"b, is kept as text.
                        if (strLast == (char.ConvertFromUtf32(34)))
                        {
                            // Substring(0, 3) is used only when more than three characters remain.
                            // With three or fewer left, any quote is treated as the closing quote
                            // without looking at what follows it.
                            if (strSource.Length > 3)
                            {
                                strSeparator = strSource.Substring(0, 3);
                            }
                            else
                            {
                                // Setting the separator text here sends that final quote down the
                                // same end-of-field path as a real separator.
                                strSeparator = "\",\"";
                            }
                            if (strSeparator == "\",\"")
                            {
                                intSwitch = 1;
                            }
                            else
                            {
                                strCurrent = strCurrent + strLast;
                            }
                        }
                        else
                        {
                            strCurrent = strCurrent + strLast;
                        }
                        // The separator is tested again to decide how much input to consume. At a
                        // field end, the quote and the comma are removed. Otherwise, only the
                        // current character is removed.
                        if (strSeparator == "\",\"")
                        {
                            if (strSource.Length > 2)
                            {
                                // Example: the remainder ","B" becomes "B", and the next outer
                                // pass drops its leading quote, leaving B to be read.
                                strSource = strSource.Substring(2);
                            }
                            else
                            {
                                // At the closing quote of the last field only that character
                                // remains, so removing it empties strSource and ends the outer
                                // loop.
                                strSource = strSource.Substring(1);
                            }
                        }
                        else
                        {
                            strSource = strSource.Substring(1);
                        }
                    }

                } while (intSwitch != 1);
                // Fields 0 to 160 always go to strTarget. From field 161 on, a field goes to
                // strMsg only after field 159 gave a positive count, with field 161 + k landing in
                // strMsg[k]. Example: field 159 = "2" sends fields 161 and 162 to strMsg[0] and
                // strMsg[1]. Without a count every field goes to strTarget.
                if ((intIndex > 160) & (intMeldlang > 0))
                {
                    strMsg[intIndex - 161] = strCurrent;
                }
                else
                {
                    strTarget[intIndex] = strCurrent;
                }
                // Field 159 is checked right after it is stored. The && keeps strTarget[159] from
                // being read at any other index, and an empty field 159 leaves intMeldlang at 0.
                if ((intIndex == 159) && (strTarget[159] != ""))
                {
                    // int.Parse throws FormatException for text that is not an integer and
                    // OverflowException for values outside the int range. Either exception leaves
                    // strTarget partly filled.
                    intMeldlang = int.Parse(strTarget[159]);
                    // The message array is sized exactly to the count. A count of zero or less
                    // leaves strMsg null and routes no field to it.
                    if (intMeldlang > 0) { strMsg = new string[intMeldlang]; }
                }
            } while ((strSource != "") & intIndex < (strTarget.Length + intMeldlang - 1));
            // This is the index of the last stored field; adding one gives the number of fields
            // read.
            return intIndex;
        }
    }
}
