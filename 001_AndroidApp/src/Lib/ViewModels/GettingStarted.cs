/*
 * View model for the getting-started screen. At construction it loads a title, a top text, seven
 * bold strings and seven normal strings from the App.GettingStarted section, and it inherits the
 * shared labels from Base.
 */
using Lib.Localization;




namespace Lib.ViewModels
{
    public class GettingStarted : Base
    {
        public readonly string Title = TextManager.Current.Get("App.GettingStarted", "Title");
        public readonly string Top = TextManager.Current.Get("App.GettingStarted", "Top");

        /// <summary>
        /// Each key equals its field name, for example BoldThree reads BoldThree. Adding an entry
        /// therefore needs both a new field and a matching text key in the App.GettingStarted
        /// section.
        /// </summary>
        public readonly string BoldOne = TextManager.Current.Get("App.GettingStarted", "BoldOne");
        public readonly string BoldTwo = TextManager.Current.Get("App.GettingStarted", "BoldTwo");
        public readonly string BoldThree = TextManager.Current.Get("App.GettingStarted", "BoldThree");
        public readonly string BoldFour = TextManager.Current.Get("App.GettingStarted", "BoldFour");
        public readonly string BoldFive = TextManager.Current.Get("App.GettingStarted", "BoldFive");
        public readonly string BoldSix = TextManager.Current.Get("App.GettingStarted", "BoldSix");
        public readonly string BoldSeven = TextManager.Current.Get("App.GettingStarted", "BoldSeven");

        /// <summary>
        /// The normal strings follow the same naming rule as the bold ones, from NormalOne to
        /// NormalSeven.
        /// </summary>
        public readonly string NormalOne = TextManager.Current.Get("App.GettingStarted", "NormalOne");
        public readonly string NormalTwo = TextManager.Current.Get("App.GettingStarted", "NormalTwo");
        public readonly string NormalThree = TextManager.Current.Get("App.GettingStarted", "NormalThree");
        public readonly string NormalFour = TextManager.Current.Get("App.GettingStarted", "NormalFour");
        public readonly string NormalFive = TextManager.Current.Get("App.GettingStarted", "NormalFive");
        public readonly string NormalSix = TextManager.Current.Get("App.GettingStarted", "NormalSix");
        public readonly string NormalSeven = TextManager.Current.Get("App.GettingStarted", "NormalSeven");


        public GettingStarted() : base() { }
    }
}
