/*
 * JSON shape of one recommendation as read and written by Newtonsoft.Json, mapping the server's
 * property names onto C# properties. Identity is the Uid: ordering and Equals both use it.
 */
using Newtonsoft.Json;

namespace UpdateYeti.Model.Recommender.JsonObjects
{
    public class Recommendation : System.IComparable
    {
        /// <summary>
        /// JsonIgnore makes the serializer skip Id in both directions, so the "_id" name is never
        /// read or written.
        /// </summary>
        [JsonProperty(PropertyName = "_id")]
        [JsonIgnore]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "uid")]
        public int Uid { get; set; }

        [JsonProperty(PropertyName = "messageType")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "messageTitle")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "messageSubTitle")]
        public string SubTitle { get; set; }

        [JsonProperty(PropertyName = "messageImageUrl")]
        public string ImageUrl { get; set; }

        [JsonProperty(PropertyName = "messageLinkUrl")]
        public string LinkUrl { get; set; }

        [JsonProperty(PropertyName = "messageButtonText")]
        public string ButtonText { get; set; }

        [JsonProperty(PropertyName = "messageButtonMouseOverText")]
        public string ButtonMouseOverText { get; set; }

        /// <summary>
        /// Client parses From and To with the exact pattern dd.MM.yyyy.
        /// </summary>
        [JsonProperty(PropertyName = "messageFrom")]
        public string From { get; set; }

        [JsonProperty(PropertyName = "messageTo")]
        public string To { get; set; }

        /// <summary>
        /// Seconds as text. Client falls back to 10 seconds when this does not parse as an integer.
        /// </summary>
        [JsonProperty(PropertyName = "messageTimeToShow")]
        public string TimeToShow { get; set; }

        [JsonProperty(PropertyName = "applicationUninstallKey")]
        public string AppUninstallKey { get; set; }

        [JsonProperty(PropertyName = "applicationName")]
        public string AppName { get; set; }

        [JsonProperty(PropertyName = "messageVersionFrom")]
        public string VersionFrom { get; set; }

        [JsonProperty(PropertyName = "messageVersionTo")]
        public string VersionTo { get; set; }

        [JsonProperty(PropertyName = "messageDirectDownload")]
        public bool DirectDownload { get; set; }

        /// <summary>
        /// Not serialized; it exists only in local state.
        /// </summary>
        [JsonIgnore]
        public UploadedType Uploaded { get; set; }

        /// <summary>
        /// Uid starts at -1 and Uploaded at Unknown. Deserialization overwrites Uid when "uid" is
        /// present.
        /// </summary>
        public Recommendation()
        {
            Uid = -1;
            Uploaded = UploadedType.Unknown;
        }

        /// <summary>
        /// Orders by descending Uid: Uid 7 against 3 returns -1, so 7 sorts first. Null sorts after
        /// any instance, and a non-Recommendation argument throws InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return -1;
            }

            var item = (Recommendation)obj;
            if (Uid == item.Uid)
            {
                return 0;
            }

            return Uid > item.Uid ? -1 : 1;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj.GetType() == GetType() && Equals((Recommendation)obj);
        }

        /// <summary>
        /// Equality is by Uid alone.
        /// </summary>
        protected bool Equals(Recommendation other)
        {
            return Uid == other.Uid;
        }

        /// <summary>
        /// Hashes the concatenated content fields and DirectDownload's text. Null strings add
        /// nothing, and Uid and Id are not included.
        /// </summary>
        public override int GetHashCode()
        {
            return
                (Type + Title + SubTitle + ImageUrl + LinkUrl + ButtonText + ButtonMouseOverText + From + To + TimeToShow
                 + AppUninstallKey + AppName + VersionFrom + VersionTo + DirectDownload).GetHashCode();
        }
    }
}
