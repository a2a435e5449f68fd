/*
 * Shows the signed-in client's referrals, the referral count and the coins earned from them,
 * reloading whenever the picker choice changes or the refresh command runs. LoadReferalList maps
 * the picker index to a count, fetches the data through Helpers.Helper and fills the bound
 * collection and properties on the main thread. SwitchVisInvis is called once before and once
 * after each load, so the picker, spinner, total label and refresh button flip into a loading
 * state and back.
 */
using DataTransferObjectsLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Essentials;
using System.Windows.Input;
using AndroidApp.Controls;
using Helpers;
using Utils;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace AndroidApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReferalPage : ContentPage
    {
        public ObservableCollection<ReferalViewModel> ReferalViewModels { get; set; }
        public List<string> CountToLoad { get; set; }
        public string CountOfReferals { get; set; }
        public decimal TotalCoinsFromReferals { get; set; }
        public ICommand RefreshReferalsCommand { get; set; }

        /// <summary>
        /// The page is its own binding context, so the XAML binds directly to the properties above.
        /// </summary>
        public ReferalPage() // 30/100/500/все
        {
            InitializeComponent();
            ReferalViewModels = new ObservableCollection<ReferalViewModel>();
            CountToLoad = new List<string>() { "Последние 30", "Последние 100", "Последние 500", "Все" };
            RefreshReferalsCommand = new Command(() =>
            {
                LoadReferalList();
            });
            BindingContext = this;
            // Setting the index away from the picker's default may raise SelectedIndexChanged,
            // which starts the first load.
            CountOfReferalsToLoadPicker.SelectedIndex = 0;



        }

        /// <summary>
        /// Each call inverts the current state rather than setting it, so calls must come in pairs
        /// to get back to the idle state.
        /// </summary>
        private void SwitchVisInvis()
        {

            MainThread.BeginInvokeOnMainThread(() =>
            {
                CountOfReferalsToLoadPicker.IsEnabled = !CountOfReferalsToLoadPicker.IsEnabled;
                Loading.IsRunning = !Loading.IsRunning;
                TotalCoinsLabel.IsVisible = !TotalCoinsLabel.IsVisible;
                RefreshReferalButton.IsEnabled = !RefreshReferalButton.IsEnabled;
            });
        }

        private async void LoadReferalList()
        {
            try
            {
                SwitchVisInvis();
                int count = 0;
                // Index 0, 1 and 2 give 30, 100 and 500; any other index, including the fourth
                // entry, sends 0.
                if (CountOfReferalsToLoadPicker.SelectedIndex == 0) { count = 30; }
                else if (CountOfReferalsToLoadPicker.SelectedIndex == 1) { count = 100; } 
                else if (CountOfReferalsToLoadPicker.SelectedIndex == 2) { count = 500; } 
                else { count = 0; }
                ReferalViewModelV2 refViewsV2 = await Helpers.Helper.GetListOfReferalViewModels(
            MainMdp.MainUri, MainMdp.Client.Id, MainMdp.Client.JwtToken, count);
                ReferalViewModels.Clear();
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    CountOfReferals = $"{refViewsV2.TotalReferals}";
                    // These are plain auto-properties, so bindings only see new values after this
                    // explicit notification.
                    OnPropertyChanged("CountOfReferals");
                    // When the result is empty, TotalCoinsFromReferals keeps its previous value.
                    if (refViewsV2.ReferalViewModels.Any())
                    {
                        TotalCoinsFromReferals = refViewsV2.TotalCoins;
                        OnPropertyChanged("TotalCoinsFromReferals");
                        foreach (ReferalViewModel model in refViewsV2.ReferalViewModels)
                        {
                            ReferalViewModels.Add(model);
                        }
                    }
                });
            }
            catch
            {
                // Any failure in the fetch or in reading the result ends up here, and finally
                // still restores the controls.
                await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Рефералы", MainMdp.SERVERERRORMESSAGE));
            }
            finally
            {
                SwitchVisInvis();
            }
        }

        private async void ReferalListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this handler again with null, which this check
            // ignores.
            if (!(e.SelectedItem is ReferalViewModel referalViewModel)) { return; }
            await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage(referalViewModel.ReferalName, "Дата регистрации: " + referalViewModel.DateRegisteredOffset.ToString("dd:MM:yyyy") + $"\n\nНачислено монет за реферала:\n{referalViewModel.InAppCurrencyTotal}"));
            // Resetting the selection lets the same row be tapped again.
            ReferalListView.SelectedItem = null;
        }

        private void CountOfReferalsToLoadPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadReferalList();
        }
    }
}
