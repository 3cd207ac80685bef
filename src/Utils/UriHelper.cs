using System.Linq;

using DentalBaseDotNet;

namespace EvreNor.Utils
{
    public class UriHelper
    {
        /// <summary>
        /// Create URI with language key-value-pair.
        /// </summary>
        /// <remarks>
        /// Which language code is applied
        /// is given by the application's language setting.
        /// </remarks>
        public static string CreateLanguageUri (string uri)
        {
            // avoid exception re language strings not being supported. Turn into English
            string languageCont = DentalConfig.ConfigBase.ApplicationSettings.LanguageId;

            // Language ids without a culture mapping fall back to "en". "page?a=1" becomes
            // "page?a=1&lang=…", and "page" becomes "page?lang=…".
            bool success = DentalConfig.I18nProvider.CultureNameForLanguageSetting.TryGetValue (languageCont, out string countryFormat);
            uri += (uri.Contains ('?') ? "&" : "?") + "lang=" + (success ? countryFormat : "en");

            return uri;
        }
    }
}
