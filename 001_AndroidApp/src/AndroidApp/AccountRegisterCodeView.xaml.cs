/*
 * Code-behind for a page that loads its XAML, turns on Android swipe navigation and binds a new
 * AccountRegisterCodeViewModel.
 */
namespace AndroidApp
{
    using Xamarin.Forms;

    public partial class AccountRegisterCodeView : ContentPage
    {
        public AccountRegisterCodeView()
        {
            InitializeComponent();

            On<Xamarin.Forms.PlatformConfiguration.Android>().EnableSwipeNavigation();

            BindingContext = new AccountRegisterCodeViewModel();
        }
    }
}
