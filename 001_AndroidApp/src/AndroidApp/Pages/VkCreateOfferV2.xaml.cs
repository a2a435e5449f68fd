/*
 * This page lets a signed-in user build an order from the shared App.OfferConstructor state and
 * send it to the server. Popups edit that shared object, and whenever any popup closes,
 * Instance_Popped re-reads it and refreshes the page's labels, icon and colors. It also runs once
 * at construction, so the page opens showing the current state. StartOfferButton_Clicked checks
 * the required fields in a fixed order and opens the popup for the first missing one. It posts an
 * OfferDto only when all of them are set. Both the help command and the submission wait until the
 * OfferAI indicator is idle, then switch it on around their network call.
 */
using AndroidApp.Controls;
using AndroidApp.Utils;
using DataTransferObjectsLib;
using Library;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VkCreateOfferV2 : ContentPage
    {
        /// <summary>
        /// Refers to the same object as App.OfferConstructor, so changes that popups make are read
        /// here. GetOfferIcon and GetOfferIconColor read App.OfferConstructor directly and see the
        /// same values.
        /// </summary>
        public OfferConstructor OfferConstructor { get; set; }
        public ICommand OrderSupportRequestedCommand { get; set; }

        public VkCreateOfferV2()
        {
            InitializeComponent();
            OfferConstructor = App.OfferConstructor;

            // Asks the server for help text and shows it in a popup. Any exception is caught, and
            // a generic server-error message is shown instead.
            OrderSupportRequestedCommand = new Command(async () =>
            {
                // Polls every 150 ms until the indicator is off, so this request does not start
                // while another call on this page is still showing the indicator.
                while (OfferAI.IsRunning)
                {
                    await Task.Delay(150);
                }
                try
                {
                    ToogleAI(true);
                    var startMessage = await GetCreatingTaskHelpRequest.GetCreatingTaskHelp(MainMdp.MainUri);
                    await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Создание заказа", startMessage));
                }
                catch
                {
                    await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Создание заказа",
                        "Произошла ошибка получения данных с сервера. Если у вас стабильное подключение к интернету, скорее всего RennoRio на техническом обслуживании, попробуйте, пожалуйста, повторить через пару минут.\n\nЕсли ошибка сохраняется:\n1 - Убедитесь что на вашем устройстве правильно установлены дата и время;\n2 - Попробуйте переподключиться к интернету или к другой сети;\n3 - Обратитесь в поддержку."));
                }
                finally
                {
                    // Runs whether the request succeeded or failed, so the indicator is always
                    // switched off again.
                    ToogleAI(false);
                }
            });
            // Binding to the page itself lets the XAML reach OrderSupportRequestedCommand and
            // OfferConstructor.
            BindingContext = this;
            // Called with null arguments to fill the labels at construction. The handler never
            // reads sender or e, so this is harmless.
            Instance_Popped(null, null);
        }

        /// <summary>
        /// The change to IsRunning is queued on the main thread rather than applied at once, so the
        /// flag may still hold its old value when this method returns.
        /// </summary>
        private void ToogleAI(bool position)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                OfferAI.IsRunning = position;
            });

        }

        private void Instance_Popped(object sender, Rg.Plugins.Popup.Events.PopupNavigationEventArgs e)
        {
            // When the shown type differs from the chosen one, the count label goes back to its
            // placeholder. If a count is set, the code further down overwrites it in this same
            // call.
            if (OfferType.Text != OfferConstructor.OfferTypeName)
            {
                OfferCount.Text = "Количество и цена";
                OfferCount.TextColor = OfferConstructor.OfferCountColor.ToHex();
            }

            OfferType.Text = OfferConstructor.OfferTypeName;
            OfferType.TextColor = OfferConstructor.OfferTypeColor.ToHex();
            OfferTypeChar.Text = GetOfferIcon();
            OfferTypeChar.TextColor = GetOfferIconColor();
            RotateOfferChar();

            // A blank link leaves the label with whatever text it already had.
            if (!string.IsNullOrWhiteSpace(OfferConstructor.OfferLink))
            {
                OfferLink.Text = OfferConstructor.OfferLink;
                OfferLink.TextColor = OfferConstructor.OfferLinkColor.ToHex();
            }

            if (OfferConstructor.OfferCount != 0)
            {
                // For example, count 10 and price 5 shows "10 шт. по 5 мон." here, and the line
                // below shows "спишется 50 монет".
                OfferCount.Text = string.Format("{0} шт. по {1} мон.", OfferConstructor.OfferCount, OfferConstructor.PricePerExe);
                OfferCount.TextColor = OfferConstructor.OfferCountColor.ToHex();
                try
                {
                    // Any exception from building this text is swallowed, and the label keeps its
                    // previous text.
                    ToBePaidLabel.Text = $"спишется {OfferConstructor.OfferCount * OfferConstructor.PricePerExe} монет";
                }
                catch
                {
                }
            }

            // A zero count clears only the cost label. The count label keeps its placeholder or
            // its earlier text.
            if (OfferConstructor.OfferCount == 0)
            {
                ToBePaidLabel.Text = string.Empty;
            }

            // Gender is shown only once a type has been chosen. Until then the label keeps its
            // existing text.
            if (OfferConstructor.OfferType != Library.OfferType.None)
            {
                OfferGender.Text = OfferConstructor.GenderName;
                OfferGender.TextColor = OfferConstructor.GenderColor.ToHex();
            }

            if (!string.IsNullOrWhiteSpace(OfferConstructor.OfferComment))
            {
                // Shows at most the first 17 characters followed by an arrow. A 40-character
                // comment is cut to 17 characters, while a 10-character one is shown whole.
                OfferComment.Text = $"{new string(OfferConstructor.OfferComment.Take(17).ToArray())}   ↴";
                OfferComment.TextColor = OfferConstructor.OfferCommentColor.ToHex();
            }
            else
            {
                OfferComment.Text = "Описание к заказу";
                OfferComment.TextColor = OfferConstructor.OfferCommentColor.ToHex();
            }

            // Only a positive interval is shown. Zero or a negative value leaves the label as it
            // was.
            if (OfferConstructor.OfferIntervals > 0)
            {
                OfferIntervals.Text = $"Не чаще 1 в {OfferConstructor.OfferIntervals} мин";
                OfferIntervals.TextColor = OfferConstructor.OfferIntervalsColor.ToHex();
            }
        }

        private void RotateOfferChar()
        {
            // Runs the animation on the main thread. A failure inside it is swallowed, so it
            // cannot take the page down.
            Device.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    // 3600 degrees means ten turns over 30 seconds. Each popup close starts the
                    // rotation again from 0.
                    OfferTypeChar.RotationY = 0;
                    await OfferTypeChar.RotateYTo(3600, 30000, Easing.SinOut);
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Like gets its own color, and every other type, including None, shares the second one.
        /// </summary>
        private Color GetOfferIconColor()
        {
            if (App.OfferConstructor.OfferType == Library.OfferType.Like)
            {
                return Color.FromHex("#D80027");
            }
            else
                return Color.FromHex("#2787F5");
        }

        private string GetOfferIcon()
        {
            // Each of the five known types maps to one character drawn by the label's font. None
            // and any other value return an empty string, which leaves the icon blank.
            switch (App.OfferConstructor.OfferType)
            {
                case Library.OfferType.Like:
                    return "\uF004";
                case Library.OfferType.Group:
                    return "\uF0C0";
                case Library.OfferType.Friend:
                    return "\uF500";
                case Library.OfferType.Comment:
                    return "\uF075";
                case Library.OfferType.Repost:
                    return "\uF064";
                default:
                    return string.Empty;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The handler is attached only while the page is visible and detached in
            // OnDisappearing. Otherwise the shared PopupNavigation.Instance would keep a reference
            // to this page and keep refreshing it while hidden.
            PopupNavigation.Instance.Popped += Instance_Popped;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            PopupNavigation.Instance.Popped -= Instance_Popped;
        }

        /// <summary>
        /// Checks run in this order: authorization, type, link, count and price, interval. Each
        /// failed check opens the matching editor popup and stops, so one tap fixes at most one
        /// missing field.
        /// </summary>
        private async void StartOfferButton_Clicked(object sender, EventArgs e)
        {
            if (!MainMdp.Client.Authorized)
            {
                await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Требуется авторизация", "Чтобы создавать заказы, вам понадобится RennoRio аккаунт. Пожалуйста, авторизуйтесь"));
                return;
            }

            if (OfferConstructor.OfferType == Library.OfferType.None)
            {
                await PopupNavigation.Instance.PushAsync(new OfferTypePopUpPage());
                return;
            }

            if (string.IsNullOrWhiteSpace(OfferConstructor.OfferLink))
            {
                await PopupNavigation.Instance.PushAsync(new OfferLinkPopUpPage());
                return;
            }

            // A zero price also counts as missing, because the budget would then be zero.
            if (OfferConstructor.OfferCount == 0 || OfferConstructor.PricePerExe == 0)
            {
                await PopupNavigation.Instance.PushAsync(new OfferCountPopUpPage());
                return;
            }

            if (OfferConstructor.OfferIntervals == 0)
            {
                await PopupNavigation.Instance.PushAsync(new OfferIntervalsPopUpPage());
                return;
            }

            // Budget is count times price, for example 10 × 5 = 50 coins, the same figure shown in
            // ToBePaidLabel.
            var offerModel = new OfferDto
            {
                Budget = OfferConstructor.OfferCount * OfferConstructor.PricePerExe,
                Currency = PaymentCurrency.Coins,
                DateCreated = DateTimeOffset.UtcNow,
                GenderTargeting = OfferConstructor.Gender,
                Link = OfferConstructor.OfferLink,
                PricePerExe = OfferConstructor.PricePerExe,
                RequestedCount = OfferConstructor.OfferCount,
                Type = OfferConstructor.OfferType,
                UserId = MainMdp.Client.Id,
                IntervalRules = OfferConstructor.OfferIntervals,
                Comment = OfferConstructor.OfferComment,
                OfferStatus = "Кто это тут запросы парсит? Чур не я."
            };

            // Waits for any running help request or other call to finish before starting the
            // submission.
            while (OfferAI.IsRunning)
            {
                await Task.Delay(150);
            }

            try
            {
                ToogleAI(true);
                // The button is disabled during the request so that repeated taps cannot send the
                // same order twice.
                StartOfferButton.IsEnabled = false;
                // A new client is created for each submission and disposed when the try block
                // exits.
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Add("Authorization", $"Bearer {MainMdp.Client.JwtToken}");
                // PostAsJsonAsync serializes offerModel as the JSON request body and sends it with
                // the bearer token set above.
                var httpResponse = await client.PostAsJsonAsync(MainMdp.MainUri + "api/userapi/CreateTask/", offerModel);

                if (httpResponse.IsSuccessStatusCode)
                {
                    // Listeners are notified so that the displayed coin balance can reflect the
                    // amount charged for the order.
                    MainMdp.BalanceChanged.Invoke();
                    Taptic.SendHapticClick(1);
                    var respMessage = await httpResponse.Content.ReadAsStringAsync();
                    // On success the server's response body is shown to the user as it is.
                    await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Создание заказа", respMessage));
                    return;
                }

                // A non-success status shows the same generic message as a thrown exception.
                await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Создание заказа",
                "Произошла ошибка получения данных с сервера. Если у вас стабильное подключение к интернету, скорее всего RennoRio на техническом обслуживании, попробуйте, пожалуйста, повторить через пару минут.\n\nЕсли ошибка сохраняется:\n1 - Убедитесь что на вашем устройстве правильно установлены дата и время;\n2 - Попробуйте переподключиться к интернету или к другой сети;\n3 - Обратитесь в поддержку."));
            }
            catch
            {
                await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Создание заказа",
                "Произошла ошибка получения данных с сервера. Если у вас стабильное подключение к интернету, скорее всего RennoRio на техническом обслуживании, попробуйте, пожалуйста, повторить через пару минут.\n\nЕсли ошибка сохраняется:\n1 - Убедитесь что на вашем устройстве правильно установлены дата и время;\n2 - Попробуйте переподключиться к интернету или к другой сети;\n3 - Обратитесь в поддержку."));
                return;
            }
            finally
            {
                // Runs after every outcome, including the early return on success, so the button
                // is always re-enabled and the indicator cleared.
                StartOfferButton.IsEnabled = true;
                ToogleAI(false);
            }
        }
    }
}
