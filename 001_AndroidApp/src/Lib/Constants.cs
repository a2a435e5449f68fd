/*
 * Holds app-wide constants: the backend base URL used by the services, plus the preference store
 * and database names.
 */
namespace Lib
{
    public static class Constants
    {
        internal const string Url = "https://api.backend.example";

        internal static string GetUrl
        {
            get
            {
                return string.Format(Url);
            }
        }

        public const string PreferenceName = "AppPreference";
        public const string DBName = "MentalAid";
    }
}
