using System;

namespace AlbeLix.Extensions.EnumSupport.Attributes
{
    /// <summary>
    /// A text that belongs to an enum member, such as the process name of a KnownProcess.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
