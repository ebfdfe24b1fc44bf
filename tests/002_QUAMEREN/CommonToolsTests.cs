/*
 * Checks two CommonTools behaviours through the converters that depend on them. Amounts are read
 * in a fixed way whatever the thread's culture is. A missing input file ends in an error document
 * instead of an exception.
 */
namespace Tests.QUAMEREN
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using global::QUAMEREN;
    using Xunit;

    /// <summary>
    /// The CommonTools rules (amounts in the ERP's culture, file reading), each through a converter that
    /// rests on it.
    /// </summary>
    public class CommonToolsTests
    {
        [Fact]
        public void FixedLengthAmountsReadInTheErpsCulture()
        {
            // Under da-DK '.' groups thousands: an amount written in one culture and read in another comes out wrong.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under da-DK, ',' is the decimal mark and '.' groups thousands. If the MT940
            // converter parsed amounts with the current culture, it would misread them, so the
            // output is expected in invariant form no matter what culture is set here.
            CultureInfo.CurrentCulture = new CultureInfo("da-DK");
            try
            {
                // The opening balance is a credit of 1234,56 and the closing balance a debit of
                // 12,5. The asserts expect the comma to become a point and the debit to come out
                // negative.
                XmlDocument result = new MTNineFortyConverter().ConvertFile(":20:S1\n:25:DK5000400440116243\n:60F:C240315DKK1234,56\n:62F:D240315DKK12,5\n");
                Assert.Equal("1234.56", result.SelectSingleNode("//Starting_Balance").InnerText);
                Assert.Equal("-12.5", result.SelectSingleNode("//Ending_Balance").InnerText);
            }
            finally
            {
                // CurrentCulture belongs to the thread, so it is restored in finally to keep later
                // tests on this thread from running under da-DK.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ReadFileLineGivesTheLinesOfTheFileTheErpNames()
        {
            // A GUID in the name keeps parallel runs from sharing one file.
            string file = Path.Combine(Path.GetTempPath(), "rates-" + Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(file, "CMKXKSV,1,x,20240315,1,USD,689.50,680.10,698.90\r\nCMKXKSV,1,x,20240315,1,EUR,745.60,741.00,750.20\r\n");
            try
            {
                XmlDocument result = new XmlDocument();
                Assert.True(new Converter().ConvertCurrencyList("DBTS01", file, ref result));
                Assert.Equal(new[] { "USD", "EUR" }, result.SelectNodes("/result/Valuta/Valutakode").Cast<XmlNode>().Select(n => n.InnerText));
                // The file gives 689.50 with a point and the output shows 689,50 with a comma, so
                // the list converter writes rates with a decimal comma.
                Assert.Equal("689,50", result.SelectSingleNode("/result/Valuta/Nationalbankkurs").InnerText);
            }
            finally
            {
                File.Delete(file);
            }
            // By now the file has been deleted, so the same path is missing and the converter is
            // expected to return false with an error root element.
            XmlDocument missing = new XmlDocument();
            Assert.False(new Converter().ConvertCurrencyList("DBTS01", file, ref missing));
            Assert.Equal("error", missing.DocumentElement.Name);
        }
    }
}
