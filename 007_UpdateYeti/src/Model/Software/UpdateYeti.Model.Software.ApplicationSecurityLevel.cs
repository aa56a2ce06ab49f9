/*
 * Orders security levels from 0 to 2; the default value, 0, is SendAndUpdate.
 */
namespace UpdateYeti.Model.Software
{
    public enum ApplicationSecurityLevel
    {
        SendAndUpdate = 0,
        SendAndNoUpdate = 1,
        NoSendingAndNoUpdate = 2,
    }
}
