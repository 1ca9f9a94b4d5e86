/*
 * Checks whether a bound int is greater than the numeric parameter; for example, a value of 3
 * gives true for parameter 2 and false for 3.
 */
namespace Galrinor.Controls;

internal class IntegerDigitVisibleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        var digit = (int)value;
        var inputDigit = System.Convert.ToInt32(parameter);
        return inputDigit < digit;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
