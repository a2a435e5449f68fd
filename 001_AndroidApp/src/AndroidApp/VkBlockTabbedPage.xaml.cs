/*
 * Xamarin.Forms tabbed page whose tabs come entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VkBlockTabbedPage : TabbedPage {
        public VkBlockTabbedPage() {
            // Builds the XAML-declared tabs; without it the page stays empty.
            InitializeComponent();
        }
    }
}
