/*
 * Holds texts from namespace App.Language, read from TextManager.Current when an instance is
 * created.
 */
using Lib.Localization;

namespace Lib.ViewModels
{
    public class Language
    {
        public readonly string Title = TextManager.Current.Get("App.Language", "Title");

        public readonly string Top = TextManager.Current.Get("App.Language", "Top");

        public readonly string SaveChanges = TextManager.Current.Get("App.Language", "SaveChanges");
    }
}
