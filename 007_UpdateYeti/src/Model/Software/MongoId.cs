/*
 * Holds a single string id read from the JSON "$id" property.
 */
using Newtonsoft.Json;

namespace UpdateYeti.Model.Software
{
    public class MongoId
    {
        [JsonProperty("$id")]
        public string Id { get; set; }
    }
}
