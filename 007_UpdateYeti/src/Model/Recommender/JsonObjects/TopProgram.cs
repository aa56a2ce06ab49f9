/*
 * Models the JSON for the server's top-programs response. Only the Programs array takes part in
 * conversion, because Id and CreateTime carry JsonIgnore.
 */
using Newtonsoft.Json;

namespace UpdateYeti.Model.Recommender.JsonObjects
{
    public class TopProgram
    {
        [JsonIgnore]
        [JsonProperty(PropertyName = "_id")]
        public object Id { get; set; }
        [JsonProperty(PropertyName = "createTime")]
        [JsonIgnore]
        public object CreateTime { get; set; }
        [JsonProperty(PropertyName = "programs")]
        public object[] Programs { get; set; }
    }
}
