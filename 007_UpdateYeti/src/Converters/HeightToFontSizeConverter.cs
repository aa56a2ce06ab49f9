/*
 * Scales a height to a font size at 65 percent, e.g. 20 gives 13; only one-way bindings work,
 * since ConvertBack throws.
 */
using System;
using System.Windows.Data;

namespace UpdateYeti.Converters
{
	[ValueConversion(typeof(double), typeof(double))]
	internal class HeightToFontSizeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var height = (double)value;
			return 0.65*(height);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

	}
}
