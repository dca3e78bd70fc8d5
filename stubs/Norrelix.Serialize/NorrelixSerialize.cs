// Stand-in for the maker's serializer library Norrelix.Serialize, which can't be had:
// only the members the log producer calls, on XmlSerializer and Json.NET.
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Norrelix.Serialize
{
    public static class NorrelixDeserialize
    {
        public static T FromXml<T>(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return default(T);
            using (var reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    public static class NorrelixSerialize
    {
        public static string ToXml<T>(this T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }
    }
}
