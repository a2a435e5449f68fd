/*
 * Holds texts from namespace App.Maerk. They are field initializers, so they are looked up in the
 * current culture at construction; the XML must be parsed before that, or each field is an empty
 * string.
 */
using Lib.Localization;

namespace Lib.ViewModels
{
    public class Maerk: Base
    {
        public readonly string Title = TextManager.Current.Get("App.Maerk", "Title");

        public readonly string HelperText = TextManager.Current.Get("App.Maerk", "HelperText");

        public readonly string Top = TextManager.Current.Get("App.Maerk", "Top");

        /// <summary>
        /// App.MaerkPlayer has its own TurnAround key, stored separately, so each namespace needs
        /// its own entry.
        /// </summary>
        public readonly string TurnAround = TextManager.Current.Get("App.Maerk", "TurnAround");

        public readonly string Buy = TextManager.Current.Get("App.Maerk", "Buy");

        public readonly string InputCode = TextManager.Current.Get("App.Maerk", "InputCode");

        public readonly string Restore = TextManager.Current.Get("App.Maerk", "Restore");

        public readonly string Paragraph = TextManager.Current.Get("App.Maerk", "Paragraph");

        public readonly string ParagraphTwo = TextManager.Current.Get("App.Maerk", "ParagraphTwo");

        public readonly string ParagraphThree = TextManager.Current.Get("App.Maerk", "ParagraphThree");
    }
}
