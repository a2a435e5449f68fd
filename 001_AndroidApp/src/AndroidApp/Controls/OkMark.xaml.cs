/*
 * Code-behind for a compiled XAML view that only loads its markup-defined content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OkMark : ContentView
    {
        public OkMark()
        {
            // Builds the children declared in the XAML; must run before they are used.
            InitializeComponent();
        }
    }
}
