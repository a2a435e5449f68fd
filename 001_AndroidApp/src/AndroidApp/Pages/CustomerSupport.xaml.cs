/*
 * Support page that loads FAQ entries from the server into a bound list, shows a tapped entry in a
 * popup, and offers to open an email to support. The FAQ list is fetched once, on the first
 * appearance that finds it empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Utils;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using AndroidApp.Controls;
using DataTransferObjectsLib;
using Xamarin.Forms.Xaml;

namespace AndroidApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerSupport : ContentPage
    {
        public RangeObservableCollection<FaqDto> FaqCollection { get; set; }

        public CustomerSupport()
        {
            InitializeComponent();
            FaqCollection = new RangeObservableCollection<FaqDto>();
            // Binding to the page itself lets the XAML list bind directly to FaqCollection.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            InitializeCollection();
        }

        private async void InitializeCollection()
        {
            // Skipping the fetch when entries exist stops each reappearance from appending
            // duplicates.
            if (FaqCollection.Any() == false)
                FaqCollection.AddRange(await GetFaqRequest.GetFaqCollection(MainMdp.MainUri));
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = (FaqDto)e.SelectedItem;
            // Clearing the selection below raises this event again with a null item, which ends
            // here.
            if (item is null) return;
            // Resetting the selection lets the same entry be tapped again.
            FaqListView.SelectedItem = null;
            await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage(item.Title, item.Text));
        }

        private async void GetSupportButton_Clicked(object sender, EventArgs e)
        {
            if(await DisplayAlert("Поддержка", "Вам будет предложено отправить нам письмо по электронной почте. Пожалуйста, опишите ваш вопрос настолько подробно, насколько это возможно, желательно со скриншотами, так мы сможем помочь вам быстрее ❤️\n\nОтправить сообщение в службу поддержки?", "Да", "Нет"))
            {
                // The subject carries the client Id, so support can identify the sender.
                if(await Launcher.CanOpenAsync(new Uri("mailto:admin@rennorio.app?subject=" + MainMdp.Client.Id)))
                {
                    await Launcher.OpenAsync(new Uri("mailto:admin@rennorio.app?subject=" + MainMdp.Client.Id));
                }
                else
                {
                    // Shown when no app can handle mailto links.
                    await DisplayAlert("Поддержка", "Кажется, у вас нет клиента для электронной почты по умолчанию, пожалуйста, напишите ваш вопрос в общий чат приложения, мы ответим на него в кратчайшие сроки!", "Ок");
                }
            }
        }
    }
}
