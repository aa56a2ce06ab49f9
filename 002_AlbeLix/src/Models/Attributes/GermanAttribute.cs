using System;

namespace AlbeLix.Models.Attributes
{
    /// <summary>
    /// The German text of a language property; its English text is the DefaultValue.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class GermanAttribute : Attribute
    {
        public GermanAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
