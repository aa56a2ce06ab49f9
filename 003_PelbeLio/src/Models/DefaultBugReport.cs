/*
 * A bug report whose Silent flag controls handling but is never serialized.
 */
using Newtonsoft.Json;

namespace PelbeLio.Models
{
    public class DefaultBugReport : AlbeLix.Models.BugReports.BugReport
    {
        [JsonIgnore]
        public bool Silent { get; set; }
    }
}
