/*
 * Shows the user's notifications in a pull-to-refresh list and opens a popup with a notification's
 * text when one is tapped. The constructor sets up the refresh command and collection, binds the
 * page to itself and runs the first load. Each load clears the list, fetches notifications with
 * the client's token, appends the local creation time to each detail and adds them in descending
 * Id order. Failures show a server-error popup, and the finally block turns off the refresh
 * indicator.
 */
using DataTransferObjectsLib;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Notifications : ContentPage
    {
        public Notifications()
        {
            InitializeComponent();

            // Refreshing reuses the same load method, whose finally block stops the spinner.
            RefreshCommand = new Command(() => InitializeCollection());

            NotificationsCollection = new RangeObservableCollection<NotificationViewModel>();

            // Binding to the page itself lets the XAML reach NotificationsCollection and
            // RefreshCommand.
            BindingContext = this;

            InitializeCollection();
        }

        private async void InitializeCollection()
        {
            try
            {
                // The list is cleared before the request, so it stays empty while loading or if
                // the request fails.
                NotificationsCollection.Clear();
                List<NotificationViewModel> notificationViewModels = (await GetNotificationsRequest.GetNotifications
                               (MainMdp.Client.JwtToken, MainMdp.MainUri)).Select
                               (notification => new NotificationViewModel
                               {
                                   Detail = notification.Detail + " (" + notification.DateCreated.ToLocalTime().ToString("dddd, dd MMMM yyyy, HH:mm") + ")",
                                   Text = notification.Text, Title = notification.Title, Id = notification.Id
                               }).OrderByDescending(n => n.Id).ToList();

                NotificationsCollection.AddRange(notificationViewModels);
            }
            catch
            {
                await PopupNavigation.Instance.PushAsync(new Controls.DisplayAlertPopUpPage("Уведомления", MainMdp.SERVERERRORMESSAGE));
            }
            finally
            {
                NotifListView.IsRefreshing = false;
            }
        }

        private async void NotifListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Setting SelectedItem to null below raises this handler again with a null item,
                // which returns here.
                if (e.SelectedItem is null)
                    return;

                var notif = (NotificationViewModel)e.SelectedItem;

                await PopupNavigation.Instance.PushAsync(new Controls.DisplayAlertPopUpPage(notif.Title, notif.Text));

                // Clearing the selection lets the same item be tapped again.
                NotifListView.SelectedItem = null;
            }
            catch { }
        }

        public RangeObservableCollection<NotificationViewModel> NotificationsCollection { get; set; }

        public ICommand RefreshCommand { get; set; }
    }
}
