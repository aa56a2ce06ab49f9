/*
 * JSON payload carrying only the integer "uid"; UploadResult extends it.
 */
using Newtonsoft.Json;

namespace UpdateYeti.Model.Recommender.JsonObjects
{
    public class UidObject
    {
        [JsonProperty(PropertyName = "uid")]
        public int Uid { get; set; }
    }
}
