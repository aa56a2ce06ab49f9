/*
 * Names the property-list formats: binary, XML, or Auto.
 */
namespace AlbeLix.Tools.Serialization
{
    public enum plistType {
        Auto,
        Binary,
        Xml
    }
}
