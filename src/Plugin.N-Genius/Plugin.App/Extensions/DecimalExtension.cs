/*
 * Formats a decimal with the "C" currency format of a given culture.
 */
using System.Globalization;

namespace Plugin.App.Extensions
{
    public static class DecimalExtension
    {
        public static string ToStringWithCurrencySymbol(this decimal value, CultureInfo cultureInfo)
        {
            // For example, 12.5 with the en-US culture gives "$12.50".
            return value.ToString("C", cultureInfo);
        }
    }
}
