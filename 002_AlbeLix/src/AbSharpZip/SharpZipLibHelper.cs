using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AlbeLix.Interfaces;
using Claunia.PropertyList;
using ICSharpCode.SharpZipLib.Zip;

namespace AbSharpZip
{
    /// <summary>
    /// Zip files through SharpZipLib, with an optional password per archive; plist entries are read
    /// with plist-cil into dictionaries, lists and plain values.
    /// </summary>
    public class SharpZipLibHelper : IZipHelper
    {
        public string GetZippedTextFileAsString(string fileNameInZip, string password, string pathOfZipFile)
        {
            return Encoding.UTF8.GetString(ReadEntry(pathOfZipFile, fileNameInZip, password));
        }

        public void WriteTextToZipFile(string textToPutintoZipFile, string fileNameInZip, string password, string pathOfZipFile)
        {
            using (var zip = File.Exists(pathOfZipFile) ? new ZipFile(pathOfZipFile) : ZipFile.Create(pathOfZipFile))
            {
                if (!string.IsNullOrEmpty(password)) zip.Password = password;
                zip.BeginUpdate();
                zip.Add(new TextDataSource(textToPutintoZipFile), fileNameInZip);
                zip.CommitUpdate();
            }
        }

        public Dictionary<string, object> PlistFromZipFile(string zippedPath, string fileName, string password)
        {
            return (Dictionary<string, object>)ToObject(PropertyListParser.Parse(ReadEntry(zippedPath, fileName, password)));
        }

        private static byte[] ReadEntry(string pathOfZipFile, string fileNameInZip, string password)
        {
            using (var zip = new ZipFile(pathOfZipFile))
            {
                if (!string.IsNullOrEmpty(password)) zip.Password = password;
                var entry = zip.GetEntry(fileNameInZip);
                if (entry == null) throw new FileNotFoundException(fileNameInZip + " is not in " + pathOfZipFile);
                using (var stream = zip.GetInputStream(entry))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }

        /// <summary>
        /// Dictionaries become Dictionary&lt;string, object&gt; and arrays List&lt;object&gt;, so
        /// callers can cast nested values the same way at every level.
        /// </summary>
        private static object ToObject(NSObject value)
        {
            var dictionary = value as NSDictionary;
            if (dictionary != null) return dictionary.ToDictionary(pair => pair.Key, pair => ToObject(pair.Value));
            var array = value as NSArray;
            if (array != null) return array.Select(ToObject).ToList();
            return value.ToObject();
        }

        private class TextDataSource : IStaticDataSource
        {
            private readonly string _text;

            public TextDataSource(string text)
            {
                _text = text;
            }

            public Stream GetSource()
            {
                return new MemoryStream(Encoding.UTF8.GetBytes(_text));
            }
        }
    }
}
