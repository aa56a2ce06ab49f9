/*
 * Shared strings: GarmeToUrl is the fallback base for the request ApiUrl, and Pass with IV encrypt
 * and decrypt the stored user email.
 */
namespace GarmeTo.Tools
{
    public class GarmeToConstants
    {
        public const string KEY_LASTAPICALL = "GarmeTo.LastGarmeToCall";
        public const string GarmeToUrl = "https://api.vendor.example/api/";
        public const string KEY_IGNOREHARDUPDATE = "KEY_IGNOREHARDUPDATE";
        public const string Pass = "YOUR_ENCRYPTION_PASSWORD_HERE";
        public const string IV = "YOUR_IV_16_CHARS";
    }
}
