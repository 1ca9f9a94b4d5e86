/*
 * Platform hook to read and set the current culture.
 */
using System.Globalization;

namespace Galrinor;

public interface ILocalize
{
    CultureInfo GetCurrentCultureInfo();
    void SetLocale(CultureInfo ci);
}
