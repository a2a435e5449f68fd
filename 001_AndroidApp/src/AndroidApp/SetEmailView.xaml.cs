/*
 * Page for setting an email: it loads its XAML, enables Android swipe navigation, binds a
 * SetEmailViewModel and refreshes the entry each time it appears.
 */
namespace AndroidApp
{
    using Xamarin.Forms;

    public partial class SetEmailView : ContentPage
    {
        public SetEmailView()
        {
            InitializeComponent();

            On<Xamarin.Forms.PlatformConfiguration.Android>().EnableSwipeNavigation();

            BindingContext = new SetEmailViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Each appearance overwrites the entry, so text typed earlier is replaced by the
            // client's email or cleared.
            if ((AppHandler.Client != null) && (AppHandler.Client.Email != null))
            {
                EmailEntry.Text = AppHandler.Client.Email;
            }
            else
            {
                EmailEntry.Text = "";
            }
        }
    }
}
