/*
 * Shifts integer binding values by a shared offset for display and back, so with ShiftValue 10 a
 * source 5 shows as 15 and converts back to 5.
 */
using System;
using System.Globalization;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls;

namespace Galrinor.Controls
{
	public class IntValueShiftDispConverter : IValueConverter
	{
		/// <summary>
		/// Static and writable, so a change affects every use of the converter, including Instance.
		/// </summary>
		public static int ShiftValue = 10;

		private static IntValueShiftDispConverter _instance = new IntValueShiftDispConverter();

		public static IntValueShiftDispConverter Instance
		{
			get { return _instance; }
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int result = (int)value + ShiftValue;

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int result = (int)value - ShiftValue;

			return result;
		}
	}
}
