/*
 * Holds texts from namespace App.BasicAssumption, looked up once when an instance is constructed.
 */
using Lib.Localization;
using Lib.ViewModels;

namespace Lib.ViewModels
{
    public class BasicAssumption: Base
    {
        public readonly string Title = TextManager.Current.Get("App.BasicAssumption", "Title");

        public readonly string Paragraph = TextManager.Current.Get("App.BasicAssumption", "Paragraph");
    }
}
