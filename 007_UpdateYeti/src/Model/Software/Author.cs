/*
 * JSON model of an author, with "name" and "url" mapped through Newtonsoft attributes.
 */
using Newtonsoft.Json;

namespace UpdateYeti.Model.Software
{
    public class Author
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
