/*
 * Picks a JSON payment converter plugin by channel and hands the conversion to it. The constructor
 * composes the plugin set once, and ConvertPayment walks it in order until one plugin's Channel
 * metadata matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Xml;

namespace QUAMEREN
{
    public class JsonConverter
    {
        private ComposeJsonConverter objQuamerenJsonConverter;

        /// <summary>
        /// Compose runs before any lookup, so QUAMERENPlugins is filled by the time ConvertPayment
        /// runs.
        /// </summary>
        public JsonConverter()
        {
            objQuamerenJsonConverter = new ComposeJsonConverter();
            objQuamerenJsonConverter.Compose();
        }

        public string ConvertPayment(string channel, XmlDocument inhouse)
        {
            try
            {
                foreach (Lazy<IJsonConverter, IDictionary<string, object>> plugin in objQuamerenJsonConverter.QUAMERENPlugins)
                {
                    bool channelFound = false;
                    // Array metadata matches when the channel contains any listed entry; for
                    // example, an entry SEPA matches channel SEPA_DK. A single value must equal
                    // the channel exactly.
                    if (plugin.Metadata["Channel"] != null && plugin.Metadata["Channel"] is string[])
                    {
                        if ((plugin.Metadata["Channel"] as string[]).Any(channel.Contains))
                        {
                            channelFound = true;
                        }
                    }
                    else
                    {
                        if (plugin.Metadata["Channel"].Equals(channel))
                        {
                            channelFound = true;
                        }
                    }

                    if (channelFound)
                    {
                        // The first matching plugin wins, and its Lazy value is created here on
                        // first use.
                        return plugin.Value.ConvertPayment(channel, inhouse);
                    }
                }
                // This is reached only when no plugin's Channel metadata matched.
                throw new Exception("QUAMEREN error message: " + channel + " not found or not supported.");
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
