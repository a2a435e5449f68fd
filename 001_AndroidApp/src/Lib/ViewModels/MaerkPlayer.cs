/*
 * Holds texts from namespace App.MaerkPlayer, resolved once from TextManager.Current when an
 * instance is created.
 */
using Lib.Localization;

namespace Lib.ViewModels
{
    public class MaerkPlayer: Base
    {
        public readonly string Top = TextManager.Current.Get("App.MaerkPlayer", "Top");

        public readonly string Duration = TextManager.Current.Get("App.MaerkPlayer", "Duration");

        public readonly string TurnAround = TextManager.Current.Get("App.MaerkPlayer", "TurnAround");
    }
}
