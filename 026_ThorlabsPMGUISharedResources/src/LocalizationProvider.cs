/*
 * Reads strings from the shared resources' Strings table through WPFLocalizeExtension. It falls
 * back to the key itself when the lookup throws or returns null or empty, so a missing entry such
 * as "PathTooLong" comes back as "PathTooLong".
 */
using System.Globalization;
using WPFLocalizeExtension.Extensions;

namespace Thorlabs.PMGUI.SharedResources {
    public static class LocalizationProvider {
        #region Public Methods

        /// <summary>
        /// Returns the string that is currently translated considering the application culture.
        /// </summary>
        public static string GetLocalizedValue(string key) {
            // Any exception from the lookup is swallowed and ends in the key fallback below.
            try {
                string result = LocExtension.GetLocalizedValue<string>("Thorlabs.PMGUI.SharedResources:Strings.Strings:" + key);
                if (string.IsNullOrEmpty(result)) {
                    return key;
                }
                return result;
            } catch { }
            return key;
        }

        /// <summary>
        /// Returns the English translation for a given key.
        /// </summary>
        public static string GetLocalizedValueUS(string key) {
            try {
                // Passes the neutral English culture explicitly, so the result does not depend on
                // the current UI culture.
                string result = LocExtension.GetLocalizedValue<string>("Thorlabs.PMGUI.SharedResources:Strings.Strings:" + key, new CultureInfo("en"));
                if (string.IsNullOrEmpty(result)) {
                    return key;
                }
                return result;
            } catch { }
            return key;
        }
        #endregion
    }
}
