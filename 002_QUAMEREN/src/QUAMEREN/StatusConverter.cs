/*
 * Routes a status file to the status-converter plug-in whose Channel metadata equals the requested
 * channel, and turns any failure into an error document with a false result.
 */
using System;
using System.Xml;

namespace QUAMEREN
{
    public class StatusConverter
    {
        private ComposeStatusConverter statusConverter;

        public StatusConverter()
        {
            statusConverter = new ComposeStatusConverter();
            // Compose runs once here, so every ConvertStatusFile call searches the same plug-in
            // list.
            statusConverter.Compose();
        }

        public bool ConvertStatusFile(string channel, string statusFile, ref XmlDocument resultXml)
        {
            try
            {
                foreach (var quamerenStatusConveter in statusConverter.QUAMERENPlugins)
                {
                    // The match is exact equality and the first matching plug-in wins; unlike
                    // XmlConverter, there is no substring or string-array matching.
                    if (quamerenStatusConveter.Metadata["Channel"].Equals(channel))
                    {
                        return quamerenStatusConveter.Value.ConvertStatusFile(statusFile, ref resultXml);
                    }
                }

                throw new Exception(string.Format("QUAMEREN error message: Channel " + channel + " not found."));
            }
            catch (Exception e)
            {
                // if any errors, records the errors, and return false.
                resultXml.LoadXml("<error/>");
                resultXml.DocumentElement.InnerText = e.Message;

                return false;
            }
        }
    }
}
