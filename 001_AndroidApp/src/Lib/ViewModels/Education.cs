/*
 * Holds texts from namespace App.Education; the link target RealLink is looked up like the rest,
 * so each culture's XML can give its own.
 */
using Lib.Localization;

namespace Lib.ViewModels
{
    public class Education: Base
    {
        public readonly string Title = TextManager.Current.Get("App.Education", "Title");
        public readonly string NormalOne = TextManager.Current.Get("App.Education", "NormalOne");
        public readonly string Link = TextManager.Current.Get("App.Education", "Link");
        public readonly string RealLink = TextManager.Current.Get("App.Education", "RealLink");
        public readonly string NormalTwo = TextManager.Current.Get("App.Education", "NormalTwo");
    }
}
