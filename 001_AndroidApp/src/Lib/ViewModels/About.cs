/*
 * View model for the about screen. Its fields read texts from the App.About section at
 * construction, and it inherits the shared labels from Base.
 */
using Lib.Localization;




namespace Lib.ViewModels
{
    public class About : Base
    {
        public readonly string Title = TextManager.Current.Get("App.About", "Title");
        public readonly string Top = TextManager.Current.Get("App.About", "Top");
        public readonly string BoldOne = TextManager.Current.Get("App.About", "BoldOne");
        public readonly string Paragraph = TextManager.Current.Get("App.About", "Paragraph");

        public About() : base() { }
    }
}
