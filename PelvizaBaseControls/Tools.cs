using System;
using System.Globalization;

namespace PelvizaBaseControls;

/// <summary>
/// Number parsing and formatting shared by the tables and charts.
/// </summary>
public static class Tools
{
    /// <summary>
    /// Lenient number parse. Numbers are taken as they are; text may use a decimal comma or a
    /// decimal point ("1,5" and "1.5" both give 1.5) and spaces between digit groups.
    /// Null, DBNull, empty text, other text and non-finite values give false.
    /// </summary>
    public static bool ValueToDouble(object value, out double result)
    {
        result = 0;
        switch (value)
        {
            case null or DBNull or bool or char:
                return false;
            case string text:
                string s = text.Trim().Replace(" ", "").Replace("\u00A0", "").Replace(',', '.');
                if (s.Length == 0 || !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed)
                    || !double.IsFinite(parsed))
                    return false;
                result = parsed;
                return true;
            case IConvertible convertible:
                try
                {
                    result = convertible.ToDouble(CultureInfo.InvariantCulture);
                    return double.IsFinite(result);
                }
                catch (Exception)
                {
                    result = 0;
                    return false;
                }
            default:
                return false;
        }
    }

    /// <summary>
    /// Formats a level for the marker labels: two decimals in the current culture.
    /// </summary>
    public static string ValueToString(double value) => value.ToString("0.00", CultureInfo.CurrentCulture);
}
