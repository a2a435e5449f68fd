/*
 * View model for the slide menu. It loads the menu title and one label for each menu entry from
 * the App.Menu section, and it inherits Base's shared labels. SlideMenuType lists the selectable
 * entries, and GetTitle turns an entry into the label for it.
 */
using Lib.Localization;

namespace Lib.ViewModels
{
    public class Menu : Base
    {
        /// <summary>
        /// Every member has a matching case in GetTitle; a new member needs its own case there, or
        /// its title comes back empty.
        /// </summary>
        public enum SlideMenuType
        {
            FrontPage,
            GettingStarted,
            VideoIntro,
            About,
            BasicAssumption,
            Education,
            Contact,
            Langauge
        }

        public readonly string MenuTitle = TextManager.Current.Get("App.Menu", "MenuTitle");
        public readonly string FrontPage = TextManager.Current.Get("App.Menu", "FrontPage");
        public readonly string GettingStarted = TextManager.Current.Get("App.Menu", "GettingStarted");
        public readonly string VideoIntro = TextManager.Current.Get("App.Menu", "VideoIntro");
        public readonly string About = TextManager.Current.Get("App.Menu", "About");
        public readonly string Code = TextManager.Current.Get("App.Menu", "Code");
        public readonly string BasicAssumption = TextManager.Current.Get("App.Menu", "BasicAssumption");
        public readonly string Education = TextManager.Current.Get("App.Menu", "Education");
        public readonly string Contact = TextManager.Current.Get("App.Menu", "Contact");
        public readonly string Language = TextManager.Current.Get("App.Menu", "Language");

        public Menu() : base() { }

        /// <summary>
        /// Maps a menu entry to its localized label through a switch. For example,
        /// SlideMenuType.Langauge returns the Language field and SlideMenuType.Contact returns
        /// Contact. A value outside the listed members, such as an integer cast to the enum,
        /// matches no case and leaves title as string.Empty.
        /// </summary>
        public string GetTitle(SlideMenuType type)
        {
            string title = string.Empty;

            switch (type)
            {
                case SlideMenuType.FrontPage:
                    title = this.FrontPage;
                    break;

                case SlideMenuType.GettingStarted:
                    title = this.GettingStarted;
                    break;

                case SlideMenuType.VideoIntro:
                    title = this.VideoIntro;
                    break;

                case SlideMenuType.About:
                    title = this.About;
                    break;

                case SlideMenuType.BasicAssumption:
                    title = this.BasicAssumption;
                    break;

                case SlideMenuType.Education:
                    title = this.Education;
                    break;

                case SlideMenuType.Contact:
                    title = this.Contact;
                    break;

                case SlideMenuType.Langauge:
                    title = this.Language;
                    break;
            }

            return title;
        }
    }
}
