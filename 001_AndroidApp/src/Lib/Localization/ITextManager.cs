/*
 * Contract for looking up localized text by namespace and key, for the current or a given culture,
 * with placeholder values.
 */
using System.Globalization;

namespace Lib.Localization
{
    public interface ITextManager
    {
        string Get<T>(string key, params object[] values) where T : class;

        string Get<T>(CultureInfo culture, string key, params object[] values) where T : class;

        string Get(string nameSpace, string key, params object[] values);

        string Get(CultureInfo culture, string nameSpace, string key, params object[] values);

        CultureInfo CurrentCulture { get; set; }
    }
}
