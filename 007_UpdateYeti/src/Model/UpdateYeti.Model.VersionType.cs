/*
 * Names three variants with implicit values 0 to 2; UpdateYeti is the default.
 */
namespace UpdateYeti.Model
{
    public enum VersionType
    {
        UpdateYeti,
        PriviVio,
        SR
    }
}
