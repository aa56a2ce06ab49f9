/*
 * Upload states in which Unknown is 0, so a default value reads as Unknown, each tagged with a
 * matching Description text.
 */
namespace UpdateYeti.Model.Recommender
{
    using System.ComponentModel;

    public enum UploadedType
    {
        [Description("Unknown")]
        Unknown = 0,
        [Description("Uploaded")]
        Uploaded = 1,
        [Description("NotUploaded")]
        NotUploaded = 2
    }
}
