using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace PritaNix.Converters
{
    /// <summary>
    /// Formats the bound value with a localized text: the ConverterParameter names a text property
    /// of the language type, read from its static Instance, and that text is the format.
    /// </summary>
    public class StringToLocalizedStringFormatConverter : IValueConverter
    {
        /// <summary>
        /// The language type whose texts are used (the program sets its own Language class).
        /// </summary>
        public static Type DefaultLanguageTypeToApplyToConversions { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var type = DefaultLanguageTypeToApplyToConversions;
            var instance = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null, null);
            var format = (string)type.GetProperty((string)parameter).GetValue(instance, null);
            return string.Format(format, value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
