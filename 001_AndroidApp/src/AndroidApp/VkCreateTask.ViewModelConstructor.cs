/*
 * Builds the VkCreateTask page from its compiled XAML and binds it to a view model supplied by the
 * settings service.
 */
using AndroidApp.Helpers;
using AndroidApp.Pages.NotifyPopups;
using DataTransferObjectsLib;
using DataTransferObjectsLib.Method.Result;
using DataTransferObjectsLib.Response;
using Plugin.StoreReview;
using Rg.Plugins.Popup.Services;
using Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using View = Xamarin.Forms.View;

namespace AndroidApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VkCreateTask : ContentPage
    {
        public VkCreateTask()
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so the XAML-created elements already exist and
            // inherit this view model as their binding source.
            BindingContext = Services.SettingsService.GetViewModel<VkCreateTaskViewModel>();
        }
    }
}
