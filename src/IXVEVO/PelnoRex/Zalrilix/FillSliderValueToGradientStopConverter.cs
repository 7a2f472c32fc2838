/*
 * Turns a slider's value, minimum and maximum into the filled fraction of its range for a binding;
 * value 30 in 10 to 60 gives (30 - 10) / 50 = 0.4.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace IXVEVO.PelnoRex.Zalrilix
{
	public class FillSliderValueToGradientStopConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values[0] == null || values[1] == null || values[2] == null)
				return null;

			double value = 0;
			double minimum = 0;
			double maximum = 0;

			try
			{
				value = (double)values[0];
				minimum = (double)values[1];
				maximum = (double)values[2];
			}
			catch (Exception)
			{
				// A value not boxed as a double fails the cast and reads as nothing filled, 0.0; a
				// null input returns null instead.
				return 0.0;
			}

			// An empty range has nothing filled.
			if (maximum == minimum)
				return 0.0;

			return (value - minimum) / (maximum - minimum);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
