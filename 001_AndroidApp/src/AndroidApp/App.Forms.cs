using System;
using AndroidApp.Utils;
using Library;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace AndroidApp
{
    /// <summary>
    /// The Xamarin.Forms application: the master-detail page, and the order form and task filter
    /// the pages share.
    /// </summary>
    public class App : Application
    {
        public static OfferConstructor OfferConstructor { get; private set; } = new OfferConstructor();
        public static OfferType OfferType { get; set; }

        public App()
        {
            Resources = new AppResources();
            OfferConstructor = new OfferConstructor();
            // The theme the settings page stored ("Light" or "Dark").
            if (Enum.TryParse(Preferences.Get("UserTheme", ""), out OSAppTheme theme))
                UserAppTheme = theme;
            MainPage = new MainMdp();
        }
    }
}
