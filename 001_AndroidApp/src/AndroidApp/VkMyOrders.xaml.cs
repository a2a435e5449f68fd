/*
 * Shows the signed-in client's offers in a list bound to ViewModels, filled by
 * Helper.GetOfferViewModels. Loads start when the picker's index changes and on pull-to-refresh.
 * The picker's IsEnabled doubles as a busy flag, so a load that arrives while another runs is
 * skipped. After a successful load of more than three offers, a review prompt appears once,
 * remembered by a marker file in the documents folder. Tapping an offer opens an OfferReport page
 * for it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Helpers;
using AndroidApp;
using Rg.Plugins.Popup.Services;
using DataTransferObjectsLib;
using Library;
using Xamarin.Essentials;
using System.IO;
using Plugin.StoreReview;

namespace AndroidApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VkMyOrders : ContentPage
    {
        /// <summary>
        /// Cleared and refilled on every load and reached from XAML because BindingContext is the
        /// page itself.
        /// </summary>
        public ObservableCollection<SimpleOfferViewModel> ViewModels { get; set; }
        public ListView ListView { get; set; }

        /// <summary>
        /// Labels read "Last 30" and "All"; index 0 maps to a count of 30 and index 1 to 0 in
        /// InitializeViewModels.
        /// </summary>
        public List<string> CountToLoad { get; set; }

        public VkMyOrders()
        {
            InitializeComponent();

            ViewModels = new ObservableCollection<SimpleOfferViewModel>();
            ListView = OfferListView;

            CountToLoad = new List<string>
            {
                "Последние 30",
                "Все"
            };

            // A pull reloads using whichever picker option is currently selected.
            ListView.RefreshCommand = new Command(() => InitializeViewModels());
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The first time, going from -1 to 0 raises SelectedIndexChanged and starts a load; if
            // the index is already 0, no change event fires and nothing reloads here.
            CountOfOffersToLoadPicker.SelectedIndex = 0;
        }

        private async void InitializeViewModels()
        {
            // A pull while a load runs leaves that load to finish, and its spinner to it.
            if (!CountOfOffersToLoadPicker.IsEnabled) return;
            try
            {
                // A disabled picker marks a load as running, which is the flag the guard above
                // checks.
                CountOfOffersToLoadPicker.IsEnabled = false;
                if (!MainMdp.Client.Authorized) return;
                // Clearing before the await leaves the list empty while fetching and after a
                // failed fetch.
                ViewModels.Clear();

                var viewModels = await Helper.GetOfferViewModels(MainMdp.Client.Id, MainMdp.Client.JwtToken,
                    MainMdp.MainUri,
                    CountOfOffersToLoadPicker.SelectedIndex == 0 ? 30 : 0);

                foreach (var viewModel in viewModels)
                {
                    // The cast expects an OfferDto; anything else throws into the outer catch and
                    // shows the server-error popup.
                    ViewModels.Add(new SimpleOfferViewModel(viewModel.OfferType, viewModel.Status, viewModel.Progress,
                    viewModel.DateCreated, (OfferDto)viewModel.OfferDtoAsObject));
                }

                // Controls are released before the review prompt, so a pending dialog does not
                // block the list.
                CountOfOffersToLoadPicker.IsEnabled = true;
                OfferListView.IsRefreshing = false;
                
                // Failures in the review step are swallowed here so they never raise the
                // server-error popup.
                try
                {
                    var docPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                    var pathWithFileName = System.IO.Path.Combine(docPath, "feedbackV2");
                    // The marker file's presence stops the prompt from repeating; fewer than four
                    // offers skips it.
                    if (!System.IO.File.Exists(pathWithFileName) && ViewModels.Count > 3)
                    {
                        if(CrossStoreReview.IsSupported)
                        {
                            await CrossStoreReview.Current.RequestReview(false);
                        }
                        else
                        {
                            var answer = await DisplayAlert("Обратная связь",
                                            "Пожалуйста, если у вас есть свободная минутка, оцените наше приложение в Google Play, это очень поможет нам! ❤️",
                                            "Оценить", "Не сейчас");

                            if (answer)
                            {
                                var uriBrowser = new Uri("https://play.google.com/store/apps/details?id=com.example.app&hl=ru");
                                var isBrowserOpened = await Xamarin.Essentials.Launcher.CanOpenAsync(uriBrowser);
                                if (isBrowserOpened)
                                    await Xamarin.Essentials.Launcher.OpenAsync(uriBrowser);
                            }
                        }
                        // Written after either branch whatever the user answered, so declining
                        // also ends the prompts.
                        System.IO.File.WriteAllText(pathWithFileName, "RennoRio.app");
                    }
                }
                catch
                { }
            }
            catch
            {
                // Reached on any failure while fetching or building the items.
                await PopupNavigation.Instance.PushAsync(
                    new Controls.DisplayAlertPopUpPage("Заказы",
                        "Произошла ошибка получения данных с сервера. Если у вас стабильное подключение к интернету, скорее всего RennoRio на техническом обслуживании, попробуйте, пожалуйста, повторить через пару минут.\n\nЕсли ошибка сохраняется:\n1 - Убедитесь что на вашем устройстве правильно установлены дата и время;\n2 - Попробуйте переподключиться к интернету или к другой сети;\n3 - Обратитесь в поддержку."), true);
            }
            finally
            {
                // Also after a guest's return or a failed load, the picker and the pull work again.
                CountOfOffersToLoadPicker.IsEnabled = true;
                OfferListView.IsRefreshing = false;
            }
        }

        private async void OfferListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = (SimpleOfferViewModel)e.SelectedItem;

            // Clearing the selection below raises this event again with null, which is ignored.
            if (item == null)
                return;

            // After the push the selection is cleared, so the same offer can be tapped again on
            // return.
            await Navigation.PushAsync(new OfferReport(item.OfferDto));
            
            // Manually deselect item.
            ListView.SelectedItem = null;
        }

        private void CountOfOffersToLoadPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Every index change starts a fresh load, unless one is already running.
            InitializeViewModels();
        }
    }
}
