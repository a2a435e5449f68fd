/*
 * Root view model that loads the shared cancel, OK, no, yes and wait labels from the App.Base
 * section. These field initializers run for each new instance of any derived view model.
 */
using Lib.Localization;




namespace Lib.ViewModels
{
    public class Base
    {
        public readonly string Cancel = TextManager.Current.Get("App.Base", "Cancel");
        public readonly string Ok = TextManager.Current.Get("App.Base", "OK");
        public readonly string No = TextManager.Current.Get("App.Base", "No");
        public readonly string Yes = TextManager.Current.Get("App.Base", "Yes");
        public readonly string WaitPlease = TextManager.Current.Get("App.Base", "WaitPlease");

        public Base() { }
    }
}
