/*
 * Converts objects to and from XML text with XmlSerializer, using in-memory streams. Both
 * directions use Encoding.Default, so a string from Serialize can be passed back to Deserialize
 * together with the type it came from.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace System
{
    public class SerializationHelper
    {
        public static string Serialize(object o)
        {
            var serializer = new XmlSerializer(o.GetType());
            var memStream = new MemoryStream();
            serializer.Serialize(memStream, o);
            memStream.Position = 0;
            var bytes = new byte[memStream.Length];
            memStream.Read(bytes, 0, bytes.Length);
            memStream.Close();
            return Encoding.Default.GetString(bytes);
        }

        public static object Deserialize(Type type, string xml)
        {
            var stream = new MemoryStream();
            byte[] data = Encoding.Default.GetBytes(xml);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
            object result;
            var serializer = new XmlSerializer(type);
            // A DTD in the input makes the reader throw instead of processing it, and no external
            // resources are resolved.
            var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
            result = serializer.Deserialize(reader);
            stream.Close();
            return result;
        }
    }
}
