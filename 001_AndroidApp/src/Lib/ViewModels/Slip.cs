/*
 * Holds texts from namespace App.Slip, looked up in the current culture at construction; missing
 * keys give empty strings.
 */
using Lib.Localization;

namespace Lib.ViewModels
{
    public class Slip: Base
    {
        public readonly string Title = TextManager.Current.Get("App.Slip", "Title");

        public readonly string Top = TextManager.Current.Get("App.Slip", "Top");

        public readonly string HelperText = TextManager.Current.Get("App.Slip", "HelperText");

        public readonly string Paragraph = TextManager.Current.Get("App.Slip", "Paragraph");
    }
}
