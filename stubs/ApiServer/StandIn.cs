// Stand-in for the vendor's API server, written for this project; not the vendor's code.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace ApiServer
{
    /// <summary>
    /// Answers the GarmeTo client on http://127.0.0.1:port/ from the files in its data folder, and
    /// keeps every request it is sent.
    /// </summary>
    public partial class StandIn : IDisposable
    {
        /// <summary>
        /// One request as received: method, path and the query and form fields merged.
        /// </summary>
        public class Received
        {
            public string Method;
            public string Path;
            public NameValueCollection Fields;
        }

        private class Reply
        {
            public string ContentType;
            public byte[] Body;
        }

        private readonly List<(Regex Path, Func<Match, NameValueCollection, Reply> Handle)> routes;
        private HttpListener listener;

        public StandIn()
        {
            // Path pattern and handler; a handler returning null answers 404. New routes go here.
            routes = new List<(Regex, Func<Match, NameValueCollection, Reply>)>
            {
                (new Regex(@"^/api/([^/]+)/api\.php$"), (m, fields) => Api(m.Groups[1].Value, fields)),
                (new Regex(@"^/api/partner/index\.html$"), (m, fields) => DataText("partner.html", "text/html; charset=utf-8")),
                (new Regex(@"^/([\w.-]+\.png)$"), (m, fields) => Image(m.Groups[1].Value)),
                (new Regex(@"^/files/info\.plist\.zip$"), (m, fields) => Zipped("info.plist", Path.Combine(DataFolder, "info.plist"))),
                (new Regex(@"^/files/lang/([\w.-]+)$"), (m, fields) => LangFile(m.Groups[1].Value)),
                (new Regex(@"^/bugreporter/reportJson$"), (m, fields) => Text(BugReport(fields) ? "true" : "false")),
            };
        }

        private static string DefaultDataFolder => Path.Combine(AppContext.BaseDirectory, "data");

        public string DataFolder { get; private set; }

        /// <summary>
        /// http://127.0.0.1:port, without a trailing slash.
        /// </summary>
        public string BaseUrl { get; private set; }

        public List<Received> Requests { get; } = new List<Received>();

        /// <summary>
        /// The well-formed bug reports received, as their JSON text.
        /// </summary>
        public List<string> BugReports { get; } = new List<string>();

        public void Start(int port, string dataFolder = null)
        {
            DataFolder = dataFolder ?? DefaultDataFolder;
            BaseUrl = "http://127.0.0.1:" + port;
            LoadHeldData();
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener?.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var fields = HttpUtility.ParseQueryString(request.Url.Query);
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                fields.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
            var path = request.Url.AbsolutePath;
            lock (Requests)
                Requests.Add(new Received { Method = request.HttpMethod, Path = path, Fields = fields });

            var response = context.Response;
            Reply reply = null;
            try
            {
                var route = routes.FirstOrDefault(r => r.Path.IsMatch(path));
                if (route.Handle != null)
                    reply = route.Handle(route.Path.Match(path), fields);
            }
            catch (Exception ex)
            {
                reply = new Reply { ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(ex.ToString()) };
                response.StatusCode = 500;
            }

            if (reply == null)
            {
                response.StatusCode = 404;
            }
            else
            {
                response.ContentType = reply.ContentType;
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            }
            response.Close();
        }

        /// <summary>
        /// The commands of the GarmeTo base protocol for one request. Each kind has its own order
        /// number: info file and languages first, so the commands after them find them in place.
        /// </summary>
        private IEnumerable<XElement> GarmeToCommands(NameValueCollection fields)
        {
            var commands = new List<XElement>();
            if (fields["LogInfos"] != null)
                commands.Add(Order(AnalyticsSaved(fields["LogInfos"]), 20));
            int infoVersion;
            if (!int.TryParse(fields["infoversion"], out infoVersion) || infoVersion < InfoVersion())
                commands.Add(Order(new XElement("downloadinfofilefrom", BaseUrl + "/files/info.plist.zip"), 1));
            commands.AddRange(LangUrls(fields["langs"]).Select((url, i) => Order(new XElement("langdownloadfrom", url), 10 + i)));
            var promotions = DataElements("promotions.xml").ToList();
            if (promotions.Any())
                commands.Add(Order(new XElement("promotions", promotions), 30));
            commands.AddRange(DataElements("textmessages.xml").Select((message, i) => Order(message, 40 + i)));
            return commands;
        }

        private static XElement AnalyticsSaved(string logInfos)
        {
            try
            {
                JsonDocument.Parse(logInfos).Dispose();
                return new XElement("analyticssaved", new XAttribute("success", "true"), "Analytics saved");
            }
            catch (JsonException ex)
            {
                return new XElement("analyticssaved", new XAttribute("success", "false"), "LogInfos is not valid JSON: " + ex.Message);
            }
        }

        /// <summary>
        /// The integer after the InfoVersion key of data/info.plist.
        /// </summary>
        private int InfoVersion()
        {
            var key = XDocument.Load(Path.Combine(DataFolder, "info.plist")).Descendants("key").First(k => k.Value == "InfoVersion");
            return int.Parse(key.ElementsAfterSelf().First().Value);
        }

        /// <summary>
        /// The languages the client lacks or holds in a lower version ("Name,Version;...").
        /// </summary>
        private IEnumerable<string> LangUrls(string langs)
        {
            var installed = new Dictionary<string, int>();
            foreach (var pair in (langs ?? string.Empty).Split(';').Select(p => p.Split(',')).Where(p => p.Length == 2))
            {
                int version;
                int.TryParse(pair[1], out version);
                installed[pair[0]] = version;
            }

            foreach (var file in Directory.GetFiles(Path.Combine(DataFolder, "lang"), "*.lang").OrderBy(f => f, StringComparer.Ordinal))
            {
                var held = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
                int version;
                if (!installed.TryGetValue(held.GetProperty("Name").GetString(), out version)
                    || version < held.GetProperty("Version").GetInt32())
                    yield return BaseUrl + "/files/lang/" + Path.GetFileName(file);
            }
        }

        /// <summary>
        /// The child elements of a data file, "{server}" replaced by this stand-in's address; none
        /// when the file is missing.
        /// </summary>
        private IEnumerable<XElement> DataElements(string fileName)
        {
            var path = Path.Combine(DataFolder, fileName);
            if (!File.Exists(path))
                return Enumerable.Empty<XElement>();
            return XElement.Parse(File.ReadAllText(path).Replace("{server}", BaseUrl)).Elements();
        }

        /// <summary>
        /// Keeps a report whose "message" is a bug report in version 2 with an exception part.
        /// </summary>
        private bool BugReport(NameValueCollection fields)
        {
            try
            {
                using (var report = JsonDocument.Parse(fields["message"] ?? string.Empty))
                {
                    var root = report.RootElement;
                    JsonElement exception, version;
                    if (fields["ReportVersion"] != "2" || !root.TryGetProperty("ReportVersion", out version) || version.GetInt32() != 2 ||
                        !root.TryGetProperty("ExceptionInfo", out exception) || exception.ValueKind != JsonValueKind.Object)
                        return false;
                }
            }
            catch (JsonException)
            {
                return false;
            }
            lock (BugReports)
                BugReports.Add(fields["message"]);
            return true;
        }

        private static Reply Text(string text)
        {
            return new Reply { ContentType = "text/plain; charset=us-ascii", Body = Encoding.ASCII.GetBytes(text) };
        }

        private Reply LangFile(string name)
        {
            var path = Path.Combine(DataFolder, "lang", name);
            return File.Exists(path) ? new Reply { ContentType = "text/plain; charset=utf-8", Body = File.ReadAllBytes(path) } : null;
        }

        private Reply DataText(string fileName, string contentType)
        {
            var text = File.ReadAllText(Path.Combine(DataFolder, fileName)).Replace("{server}", BaseUrl);
            return new Reply { ContentType = contentType, Body = new UTF8Encoding(false).GetBytes(text) };
        }

        private Reply Image(string name)
        {
            var path = Path.Combine(DataFolder, "images", name);
            return File.Exists(path) ? new Reply { ContentType = "image/png", Body = File.ReadAllBytes(path) } : null;
        }

        private static Reply Zipped(string entryName, string path)
        {
            using (var memory = new MemoryStream())
            {
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
                using (var entry = zip.CreateEntry(entryName).Open())
                using (var file = File.OpenRead(path))
                    file.CopyTo(entry);
                return new Reply { ContentType = "application/zip", Body = memory.ToArray() };
            }
        }

        private static Reply Xml(IEnumerable<XElement> commands)
        {
            var text = "<?xml version='1.0' encoding='utf-8'?>\r\n<xml>"
                + string.Concat(commands.Select(c => c.ToString(SaveOptions.DisableFormatting))) + "</xml>";
            return new Reply { ContentType = "text/xml; charset=utf-8", Body = new UTF8Encoding(false).GetBytes(text) };
        }

        private static XElement Order(XElement command, int order)
        {
            command.SetAttributeValue("order", order);
            return command;
        }
    }
}
