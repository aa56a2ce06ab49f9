// Stand-in for the vendor's API server, written for this project; not the vendor's code.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ApiServer
{
    /// <summary>
    /// The UpdateYeti endpoint's commands and the recommendation commands, answered from
    /// data/catalogue.json and data/recommendations.json; votes and new recommendations are kept
    /// while the stand-in runs.
    /// </summary>
    public partial class StandIn
    {
        // Each vote command and the catalogue field it counts on; a "No" vote takes one back.
        private static readonly Dictionary<string, (string Field, int Step)> Votes = new Dictionary<string, (string, int)>
        {
            { "Vote-Connection", ("Vote-Connection", 1) },
            { "Vote-WrongConnection", ("Vote-WrongConnection", 1) },
            { "Vote-SelfUpdate", ("Vote-SelfUpdate", 1) },
            { "Vote-NoSelfUpdate", ("Vote-SelfUpdate", -1) },
            { "Vote-PaidUpgrade", ("Vote-PaidUpgrade", 1) },
            { "Vote-NoPaidUpgrade", ("Vote-PaidUpgrade", -1) },
            { "Vote-WrongVersion", ("Vote-WrongVersion", 1) },
        };

        private readonly object held = new object();
        private List<JsonObject> catalogue;
        private List<JsonObject> recommendations;
        private int nextUid;

        /// <summary>
        /// While on, the UpdateYeti endpoint answers only the maintenance-mode command.
        /// </summary>
        public bool MaintenanceMode { get; set; }

        private void LoadHeldData()
        {
            catalogue = DataObjects("catalogue.json");
            recommendations = DataObjects("recommendations.json");
            nextUid = recommendations.Select(r => (int?)r["uid"] ?? 0).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// The objects of a JSON array data file, "{server}" replaced; none when the file is missing.
        /// </summary>
        private List<JsonObject> DataObjects(string fileName)
        {
            var path = Path.Combine(DataFolder, fileName);
            if (!File.Exists(path))
                return new List<JsonObject>();
            return JsonNode.Parse(File.ReadAllText(path).Replace("{server}", BaseUrl)).AsArray().Select(n => n.AsObject()).ToList();
        }

        /// <summary>
        /// /api/&lt;endpoint&gt;/api.php: the base commands, then the answer to a recommendation
        /// command or, on the updateyeti endpoint, to an UpdateYeti command. GetAllPrograms and
        /// maintenance mode answer their one element alone.
        /// </summary>
        private Reply Api(string endpoint, NameValueCollection fields)
        {
            var command = fields["command"];
            var updateYeti = endpoint == "updateyeti";
            if (updateYeti && MaintenanceMode)
                return Xml(new[] { new XElement("maintainancemode") });
            var commands = new List<XElement>();
            if (!updateYeti || command != "GetAllPrograms")
                commands.AddRange(GarmeToCommands(fields));
            lock (held)
            {
                var answer = RecommendationCommand(command, fields)
                    ?? (updateYeti && !string.IsNullOrEmpty(command) ? UpdateYetiCommand(command, fields) : null);
                if (answer != null)
                    commands.Add(answer);
            }
            return Xml(commands);
        }

        /// <summary>
        /// Null for a vote, which only counts.
        /// </summary>
        private XElement UpdateYetiCommand(string command, NameValueCollection fields)
        {
            var apps = fields["software"] == null ? new List<JsonNode>() : JsonNode.Parse(fields["software"]).AsArray().ToList();
            var text = fields["usersearch"] ?? string.Empty;
            switch (command)
            {
                case "Fetch":
                case "FindUpdateForApp":
                    return Uy(catalogue.Where(e => apps.Any(a => Matches(a, e))), fields);
                case "Search":
                    return Uy(catalogue.Where(e => apps.Count == 0 || apps.Any(a => Matches(a, e) || Related(a, e))), fields);
                case "UserSearch":
                    return Uy(catalogue.Where(e => Contains(Str(e, "name"), text) || Contains(Str(e, "author", "name"), text)), fields);
                case "UserSearchUrl":
                    return Uy(catalogue.Where(e => UrlMatches(e, text)), fields);
                case "GetAllRecommendation":
                    return Sr(new JsonArray(recommendations.Select(r => r.DeepClone()).ToArray()));
                case "GetTopPrograms":
                    return Sr(new JsonObject { ["programs"] = Programs(catalogue.OrderByDescending(e => (int?)e["Vote-Connection"] ?? 0)) });
                case "GetAllPrograms":
                    return Sr(Programs(catalogue));
            }
            if (!Votes.ContainsKey(command))
                return new XElement("sr", "Command not found");
            var (field, step) = Votes[command];
            foreach (var app in apps)
            {
                var entry = catalogue.FirstOrDefault(e => Linked(app, e)) ?? catalogue.FirstOrDefault(e => Matches(app, e));
                if (entry != null)
                    entry[field] = Math.Max(0, ((int?)entry[field] ?? 0) + step);
            }
            return null;
        }

        /// <summary>
        /// Create gives each sent recommendation a new uid; update and remove act on the held one
        /// with the sent uid. Null for any other command.
        /// </summary>
        private XElement RecommendationCommand(string command, NameValueCollection fields)
        {
            if (command != "CreateRecommendation" && command != "UpdateRecommenation" && command != "RemoveRecommenation")
                return null;
            var answer = new JsonArray();
            foreach (var sent in JsonNode.Parse(fields["recommendation"]).AsArray().Select(n => (JsonObject)n.DeepClone()))
            {
                var index = recommendations.FindIndex(r => (int?)r["uid"] == ((int?)sent["uid"] ?? -1));
                switch (command)
                {
                    case "CreateRecommendation":
                        sent["uid"] = nextUid;
                        recommendations.Add(sent);
                        answer.Add(new JsonObject { ["uid"] = nextUid++ });
                        continue;
                    case "UpdateRecommenation":
                        if (index >= 0)
                            recommendations[index] = sent;
                        break;
                    default:
                        if (index >= 0)
                            recommendations.RemoveAt(index);
                        break;
                }
                answer.Add(index >= 0);
            }
            return Sr(answer);
        }

        /// <summary>
        /// The client's own link rules: linked to the entry's id, an uninstall key ending with the
        /// entry's, or the same name.
        /// </summary>
        private static bool Matches(JsonNode app, JsonObject entry)
        {
            var key = Str(entry, "uninstallKey");
            var name = Str(app, "ApplicationName");
            return Linked(app, entry)
                || (!string.IsNullOrEmpty(key) && Str(app, "UninstallKey")?.EndsWith(key, StringComparison.Ordinal) == true)
                || (name != null && name == Str(entry, "name"));
        }

        private static bool Linked(JsonNode app, JsonObject entry)
        {
            var id = Str(app, "LinkedServerInfo", "id");
            return id != null && id == Str(entry, "id");
        }

        /// <summary>
        /// A word of three or more letters in both names, or the app's publisher as the author.
        /// </summary>
        private static bool Related(JsonNode app, JsonObject entry)
        {
            var publisher = Str(app, "Publisher");
            return Words(Str(app, "ApplicationName")).Intersect(Words(Str(entry, "name"))).Any()
                || (!string.IsNullOrEmpty(publisher) && string.Equals(publisher, Str(entry, "author", "name"), StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<string> Words(string text)
        {
            return Regex.Split((text ?? string.Empty).ToLowerInvariant(), @"\W+").Where(w => w.Length >= 3);
        }

        private static bool Contains(string text, string part)
        {
            return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// One of the entry's addresses on the searched host (a leading "www." ignored), at, under
        /// or above the searched path.
        /// </summary>
        private static bool UrlMatches(JsonObject entry, string searched)
        {
            Uri wanted;
            if (!Uri.TryCreate(searched, UriKind.Absolute, out wanted))
                return false;
            return new[] { Str(entry, "url"), Str(entry, "aboutInfoUrl"), Str(entry, "updateInfoUrl"), Str(entry, "author", "url") }.Any(url =>
            {
                Uri uri;
                return Uri.TryCreate(url, UriKind.Absolute, out uri) && Host(uri) == Host(wanted)
                    && (Under(uri.AbsolutePath, wanted.AbsolutePath) || Under(wanted.AbsolutePath, uri.AbsolutePath));
            });
        }

        private static string Host(Uri uri)
        {
            var host = uri.Authority.ToLowerInvariant();
            return host.StartsWith("www.") ? host.Substring(4) : host;
        }

        private static bool Under(string path, string top)
        {
            return (path.TrimEnd('/') + "/").StartsWith(top.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The string at a path of property names, or null.
        /// </summary>
        private static string Str(JsonNode node, params string[] path)
        {
            foreach (var name in path)
                node = (node as JsonObject)?[name];
            string text;
            return node is JsonValue value && value.TryGetValue(out text) ? text : null;
        }

        private static JsonArray Programs(IEnumerable<JsonObject> entries)
        {
            return new JsonArray(entries.Select(e => (JsonNode)new JsonObject
            {
                ["ApplicationName"] = Str(e, "name"),
                ["ApplicationUninstallKey"] = Str(e, "uninstallKey")
            }).ToArray());
        }

        /// <summary>
        /// The entries as a JSON list, at most "limit" of them when it is positive.
        /// </summary>
        private static XElement Uy(IEnumerable<JsonObject> entries, NameValueCollection fields)
        {
            int limit;
            if (int.TryParse(fields["limit"], out limit) && limit > 0)
                entries = entries.Take(limit);
            return new XElement("uy", new XCData(new JsonArray(entries.Select(e => e.DeepClone()).ToArray()).ToJsonString()));
        }

        private static XElement Sr(JsonNode json)
        {
            return new XElement("sr", new XCData(json.ToJsonString()));
        }
    }
}
