/*
 * View model for the front page. Each field holds a localized string that is fetched from the
 * App.FrontPage section when an instance is created, and the shared labels come from Base. Besides
 * the title, intro paragraphs, duration and price, it carries two more groups, each with a title,
 * description, duration and price.
 */
using Lib.Localization;




namespace Lib.ViewModels
{
    public class FrontPage : Base
    {
        public readonly string Title = TextManager.Current.Get("App.FrontPage", "Title");
        public readonly string Top = TextManager.Current.Get("App.FrontPage", "Top");
        public readonly string Paragraph = TextManager.Current.Get("App.FrontPage", "Paragraph");
        public readonly string ParagraphTwo = TextManager.Current.Get("App.FrontPage", "ParagraphTwo");
        public readonly string Duration = TextManager.Current.Get("App.FrontPage", "Duration");
        public readonly string Price = TextManager.Current.Get("App.FrontPage", "Price");

        /// <summary>
        /// The field names use an upper-case prefix while the lookup keys use mixed case. For
        /// example, SLIPTitle reads the key SlipTitle, so renaming a field does not change which
        /// text it loads.
        /// </summary>
        public readonly string SLIPTitle = TextManager.Current.Get("App.FrontPage", "SlipTitle");
        public readonly string SLIPDescription = TextManager.Current.Get("App.FrontPage", "SlipDescription");
        public readonly string SLIPDuration = TextManager.Current.Get("App.FrontPage", "SlipDuration");
        public readonly string SLIPPrice = TextManager.Current.Get("App.FrontPage", "SlipPrice");

        public readonly string MAERKTitle = TextManager.Current.Get("App.FrontPage", "MaerkTitle");
        public readonly string MAERKDescription = TextManager.Current.Get("App.FrontPage", "MaerkDescription");
        public readonly string MAERKDuration = TextManager.Current.Get("App.FrontPage", "MaerkDuration");
        public readonly string MAERKPrice = TextManager.Current.Get("App.FrontPage", "MaerkPrice");

        public FrontPage() : base() { }
    }
}
