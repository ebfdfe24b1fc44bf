using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace QUAMEREN.Common
{
    /// <summary>
    /// Writes a [DataContract] model as JSON, with the names and order its [DataMember]s give.
    /// </summary>
    public static class CustomJsonSerializer
    {
        public static string Serialize<T>(T obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
