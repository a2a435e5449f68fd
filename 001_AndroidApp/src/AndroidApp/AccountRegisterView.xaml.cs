/*
 * Code-behind for a page that loads its XAML, enables Android swipe navigation and binds a new
 * AccountRegisterViewModel as its binding context.
 */
namespace AndroidApp
{
    using Xamarin.Forms;

    public partial class AccountRegisterView : ContentPage
    {
        public AccountRegisterView()
        {
            InitializeComponent();

            On<Xamarin.Forms.PlatformConfiguration.Android>().EnableSwipeNavigation();

            BindingContext = new AccountRegisterViewModel();
        }
    }
}
