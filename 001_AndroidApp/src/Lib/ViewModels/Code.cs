/*
 * Holds texts from namespace App.Code, with separate iOS and Android paragraphs, resolved in the
 * current culture at construction.
 */
using Lib.Localization;

namespace Lib.ViewModels
{
    public class Code: Base
    {
        public readonly string Title = TextManager.Current.Get("App.Code", "Title");

        public readonly string Hint = TextManager.Current.Get("App.Code", "Hint");

        public readonly string Validate = TextManager.Current.Get("App.Code", "Validate");

        public readonly string ParagraphIOS = TextManager.Current.Get("App.Code", "ParagraphIos");

        public readonly string ParagraphANDROID = TextManager.Current.Get("App.Code", "ParagraphAndroid");
    }
}
