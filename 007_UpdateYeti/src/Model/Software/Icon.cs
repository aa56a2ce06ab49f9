/*
 * JSON model of an icon, with "url" and "type" mapped through Newtonsoft attributes.
 */
using Newtonsoft.Json;

namespace UpdateYeti.Model.Software
{
    public class Icon
    {
        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
