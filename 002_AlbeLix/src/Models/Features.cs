/*
 * Plain holder of four on/off feature flags, each false until set.
 */
using System.Xml.Serialization;
using AlbeLix.Tools.Serialization;

namespace AlbeLix.Models
{
    public class Features
    {
        public bool LiteRegistration { get; set; }
        public bool TipScreen { get; set; }
        public bool Advertisements { get; set; }
        public bool Expires { get; set; }
    }
}
