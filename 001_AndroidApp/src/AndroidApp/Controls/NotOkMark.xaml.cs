/*
 * Code-behind for a XAML-defined view whose constructor builds its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotOkMark : ContentView
    {
        public NotOkMark()
        {
            InitializeComponent();
        }
    }
}
