using AndroidApp.Utils;
using Library;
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
            MainPage = new MainMdp();
        }
    }
}
