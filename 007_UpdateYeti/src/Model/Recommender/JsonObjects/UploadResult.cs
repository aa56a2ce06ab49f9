/*
 * Adds a boolean "result" to the uid payload.
 */
using Newtonsoft.Json;

namespace UpdateYeti.Model.Recommender.JsonObjects
{
    public class UploadResult : UidObject
    {
        [JsonProperty(PropertyName = "result")]
        public bool Result { get; set; }
    }
}
