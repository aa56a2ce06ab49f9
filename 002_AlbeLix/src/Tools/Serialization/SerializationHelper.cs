using System;
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace AlbeLix.Tools.Serialization
{
    /// <summary>
    /// Writes objects to files and reads them back: XML for the settings stores, JSON for exported
    /// information.
    /// </summary>
    public static class SerializationHelper
    {
        public static object Deserialize(Type type, string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }

        public static bool Serialize(object obj, string filePath)
        {
            using (var stream = File.Create(filePath))
            {
                new XmlSerializer(obj.GetType()).Serialize(stream, obj);
            }
            return true;
        }

        public static void JsonSerializeToFile(object obj, string filePath)
        {
            File.WriteAllText(filePath, JsonConvert.SerializeObject(obj, Formatting.Indented));
        }
    }
}
