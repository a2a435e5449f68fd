/*
 * Shows the client's deposits for one chosen date. The constructor limits the date picker to the
 * range from the client's creation date to today (UTC), hooks pull-to-refresh and starts a
 * background search for lost purchases. Appearing, pulling to refresh and picking a new date all
 * call LoadDepositsList. It clears the list, fetches deposits for the picker's date, maps them to
 * view models and shows either the rows or the empty label. The picker stays disabled until the
 * load finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Library;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

 using DataTransferObjectsLib;

namespace AndroidApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DepositsPage
    {
        /// <summary>
        /// The list binds to this through BindingContext; each load fills it with a single AddRange
        /// call.
        /// </summary>
        public RangeObservableCollection<DepositsViewModel> DepositsCollection { get; set; }

        private List<DepositsViewModel> DepViewModels { get; set; }

        public DepositsPage()
        {
            InitializeComponent();
      
            DepositsCollection = new RangeObservableCollection<DepositsViewModel>();
            // Client.DateCreated must have a value here, or .Value throws while the page is built.
            DatePicker.MinimumDate = MainMdp.Client.DateCreated.Value.Date;
            DatePicker.MaximumDate = DateTimeOffset.UtcNow.Date;

            DepViewModels = new List<DepositsViewModel>();

            DepositsViewList.RefreshCommand = new Command(() => { LoadDepositsList(); });

            BindingContext = this;

            try
            {
                // The task is not awaited, so this try/catch only covers starting it, not failures
                // inside the lambda.
                Task.Factory.StartNew(async () =>
                {
                    await InAppPurchases.FindAllLostPurchases();
                });
            }
            catch
            {
            }
        }

        protected override void OnAppearing()
        {
            LoadDepositsList();
            base.OnAppearing();
        }

        /// <summary>
        /// async void, so callers cannot await it, and loads from refresh, appearing and date
        /// change can overlap.
        /// </summary>
        private async void LoadDepositsList()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    EmptyListLabel.IsVisible = false;
                    DatePicker.IsEnabled = false;

                    DepositsCollection.Clear();
                    DepViewModels.Clear();
                });

                var depositDtos = await MainMdp.Client.GetDepositDtos(DatePicker.Date);

                DepViewModels = depositDtos.Select(dep => new DepositsViewModel
                {
                    HowMany = $"{dep.Amount}",
                    Reason = (dep.Amount < 0 && dep.DepositReason == DepositReason.BlockingPayment)
                        ? "Штраф"
                        : (EnumsToNames.GetNameOfDepositReason(dep.DepositReason) ?? ""),
                    DateDeposited = dep.DateCreated.ToLocalTime().ToString("dddd, dd MMMM yyyy, HH:mm") ?? "",
                    DateCreated = dep.DateCreated.ToLocalTime(),
                }).ToList();

                // The finally block still runs on this early return, so the picker is re-enabled.
                if (!DepViewModels.Any())
                {
                    EmptyListLabel.IsVisible = true;
                    return;
                }

                DepositsCollection.AddRange(DepViewModels);
            }

            catch (Exception)
            {
                // Any failure in fetching or mapping ends with the empty label shown.
                EmptyListLabel.IsVisible = true;
            }

            finally
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    DepositsViewList.IsRefreshing = false;
                    DatePicker.IsEnabled = true;
                });
            }
        }

        private void DatePicker_OnDateSelected(object sender, DateChangedEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Reloads only when the date actually changed.
                if (e.NewDate == e.OldDate)
                {
                    return;
                }

                LoadDepositsList();
            });
        }
    }
}
