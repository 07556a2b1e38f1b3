using System.Globalization;
using WPFLocalizeExtension.Engine;

namespace Thorlabs.PMGUI.SharedResources.Converters
{
    /// <summary>
    /// Replaces the text of an infinite reading, as double.ToString writes it, with the localized
    /// "out of range" text. Any other text is returned unchanged.
    /// </summary>
    public static class OutOfRangeConverter
    {
        public static string InfinityToOutOfRange(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // The readings are formatted with the invariant, the current or the application
            // culture, so the infinity symbols of all three are recognised.
            foreach (CultureInfo culture in new[] { CultureInfo.InvariantCulture, CultureInfo.CurrentCulture, LocalizeDictionary.Instance.Culture })
            {
                if (culture != null && (value.Equals(culture.NumberFormat.PositiveInfinitySymbol) || value.Equals(culture.NumberFormat.NegativeInfinitySymbol)))
                {
                    return LocalizationProvider.GetLocalizedValue("OutOfRange");
                }
            }

            return value.Contains("∞") ? LocalizationProvider.GetLocalizedValue("OutOfRange") : value;
        }
    }
}
