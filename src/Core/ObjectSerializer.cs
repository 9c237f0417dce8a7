/*
 * XML round trips of any type through XmlSerializer: FromXml reads an object back from a string,
 * and ToXml writes it as an indented string.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace FMRadio.Core
{
    public static class ObjectSerializer<T>
    {
        public static T FromXml(string xml, string defaultNamespace)
        {
            using (StringReader reader = new StringReader(xml))
            {
                // A null defaultNamespace, as FeedManager and the tests pass it, reads elements
                // with no default namespace.
                return (T)new XmlSerializer(typeof(T), defaultNamespace).Deserialize(reader);
            }
        }

        // The text declares UTF-8, the encoding the file is written in.
        public static string ToXml(T obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // UTF8Encoding(false) writes no byte-order mark, so the decoded string starts with
                // the XML declaration and not with a U+FEFF character.
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                {
                    new XmlSerializer(typeof(T)).Serialize(writer, obj);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
