/*
 * Popup page where the user sets how many executions an offer needs and how many coins to pay for
 * each, shown before saving to the shared App.OfferConstructor. On appearing it builds a price
 * list and label texts from the offer type, then restores earlier values. Typing or picking a
 * price recomputes the displayed total. The confirm button validates both inputs, writes them to
 * the constructor and closes every open popup.
 */
using Library;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfferCountPopUpPage : PopupPage
    {
        public List<int> PricesPerExe { get; set; }
        public OfferCountPopUpPage()
        {
            InitializeComponent();
            PricesPerExe = new List<int>();
            // Makes this page the binding source, so any XAML bindings resolve against properties
            // such as PricesPerExe.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Prices must be loaded first, because the restore step selects an item or index from
            // the picker's ItemsSource.
            FillPrices();
            FillFieldsOrRestoreExisted();
        }

        void FillFieldsOrRestoreExisted()
        {
            // Zero marks a value as not yet set, so only nonzero stored values are restored.
            if (App.OfferConstructor.OfferCount != 0)
                CountEditor.Text = App.OfferConstructor.OfferCount.ToString();
            if (App.OfferConstructor.PricePerExe != 0)
                PricesPicker.SelectedItem = App.OfferConstructor.PricePerExe;
            else
                PricesPicker.SelectedIndex = 2;
        }

        /// <summary>
        /// Sets the question labels for the offer type and fills the picker. The minimum price per
        /// execution differs by type, from 2 up to 5.
        /// </summary>
        void FillPrices()
        {
            switch (App.OfferConstructor.OfferType)
            {
                case OfferType.Like:
                    CountDiscrLabel.Text = "Сколько нужно лайков?"; PriceDiscrLabel.Text = "Сколько монет вы готовы заплатить за 1 лайк?";
                    PricesPerExe = new List<int>(GetArrayOfPrices(2));
                    break;
                case OfferType.Group:
                    CountDiscrLabel.Text = "Сколько нужно подписчиков?"; PriceDiscrLabel.Text = "Сколько монет вы готовы заплатить за 1 подписчика?";
                    PricesPerExe = new List<int>(GetArrayOfPrices(5));
                    break;
                case OfferType.Friend:
                    PriceDiscrLabel.Text = "Сколько монет вы готовы заплатить за 1 друга?"; CountDiscrLabel.Text = "Сколько нужно друзей?";
                    PricesPerExe = new List<int>(GetArrayOfPrices(5));
                    break;
                case OfferType.Comment:
                    PriceDiscrLabel.Text = "Сколько монет вы готовы заплатить за 1 комментарий?"; CountDiscrLabel.Text = "Сколько нужно комментариев?";
                    PricesPerExe = new List<int>(GetArrayOfPrices(4));
                    break;
                case OfferType.Repost:
                    PriceDiscrLabel.Text = "Сколько монет вы готовы заплатить за 1 репост?"; CountDiscrLabel.Text = "Сколько нужно репостов?";
                    PricesPerExe = new List<int>(GetArrayOfPrices(4));
                    break;
                default:
                    // Any other offer type gets the full range 0..10 with the labels left as they
                    // are.
                    PricesPerExe = new List<int>(GetArrayOfPrices());
                    break;
            }
            PricesPicker.ItemsSource = PricesPerExe;
        }

        /// <summary>
        /// Returns consecutive prices from firstPrice through 10. For example, 4 gives {4, 5, 6, 7,
        /// 8, 9, 10}, which is 7 items.
        /// </summary>
        static int[] GetArrayOfPrices(int firstPrice = 0)
        {
            int[] prices = new int[11 - firstPrice];
            for (int n = 0; n < prices.Length; n++)
            {
                prices[n] = firstPrice;
                firstPrice++;
            }
            return prices;
        }

        /// <summary>
        /// Each failed check clears or refocuses the offending control and returns, so nothing is
        /// saved until all checks pass.
        /// </summary>
        async void CountProvidedButton_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(CountEditor.Text))
            {
                CountEditor.Text = string.Empty;
                CountEditor.Focus();
                return;
            }

            if (!int.TryParse(CountEditor.Text, out int finalCount))
            {
                CountEditor.Text = string.Empty;
                CountEditor.Focus();
                return;
            }

            if (finalCount < 1)
            {
                CountEditor.Text = string.Empty;
                CountEditor.Focus();
                return;
            }

            if (PricesPicker.SelectedItem == null || !int.TryParse(PricesPicker.SelectedItem.ToString(), out int finalPrice))
            {
                PricesPicker.Focus();
                return;
            }

            // Rejects prices below 2, which can only be picked from the default 0..10 list.
            if (finalPrice < 2)
            {
                PricesPicker.Focus();
                return;
            }
            App.OfferConstructor.OfferCount = finalCount;
            App.OfferConstructor.PricePerExe = finalPrice;
            await PopupNavigation.Instance.PopAllAsync();
        }

        /// <summary>
        /// One non-digit character clears the whole entry rather than just removing that character.
        /// </summary>
        private void CountEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = CountEditor.Text;
            for (int n = 0; n < text.Length; n++)
            {
                if (!char.IsDigit(text[n]))
                    CountEditor.Text = string.Empty;
            }
            UpdatePriceDiscr();
        }

        /// <summary>
        /// Shows price times count, e.g. 4 × 100 gives "400 монет". Any exception, such as casting
        /// a null selection, is swallowed and the label keeps its previous text.
        /// </summary>
        void UpdatePriceDiscr()
        {
            try
            {
                if (!int.TryParse(CountEditor.Text, out int count))
                    return;

                CalculatePriceLabel.Text = $"{(int)PricesPicker.SelectedItem * count} монет";
            }
            catch (Exception) { }
        }

        private void PricesPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            int pricePerPerson = (int)PricesPicker.SelectedItem;
            UpdatePriceDiscr();
        }

    }
}
