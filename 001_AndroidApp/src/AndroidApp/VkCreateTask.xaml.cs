/*
 * Lets a user fill in and submit a paid order that has an offer type, an execution count, a
 * per-execution price in in-app coins, a link, an optional comment, an interval and gender
 * targeting. Picking a type rebuilds the price list so that it starts at that type's minimum. Each
 * change to the count or the price refreshes the bound total-price text. The start button
 * validates the fields, builds an OfferDto, checks the minimum prices and POSTs it with the
 * client's bearer token. Afterwards it may offer a top-up when the coin balance is low.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using DataTransferObjectsLib;
using Library;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VkCreateTask : ContentPage
    {
        #region XAML

        /// <summary>
        /// Order matters: the TypesPicker index plus one is cast to OfferType when the order is
        /// built, and the second constructor subtracts one to restore the selection.
        /// </summary>
        public List<string> OfferTypes { get; set; }
        /// <summary>
        /// Replaced with a new list on each type change and pushed directly into
        /// PricesPicker.ItemsSource, because the property raises no change notification.
        /// </summary>
        public List<int> PricesPerExe { get; set; }
        /// <summary>
        /// Starts at 2 and is kept in sync with IntervalSlider by both slider handlers. It is sent
        /// as IntervalRules.
        /// </summary>
        public int IntervalMinutes { get; set; } = 2;

        public ICommand ExpandAdvancedCommand { get; set; }
        public ICommand OrderSupportRequestedCommand { get; set; }

        #endregion

        #region Вспомогательные свойства

        public List<string> GenderSource { get; set; }
        /// <summary>
        /// Toggled between two glyph codes by ExpandAdvancedCommand, with a change notification, so
        /// the bound expander icon flips.
        /// </summary>
        public string CollapseChar { get; set; } = "\uF13A";
        public string TotalPriceMainText { get; set; } = "Цена 0";

        #endregion

        #region Основные

        /// <summary>
        /// Shared by both constructors: it fills the bound lists, creates the commands and binds
        /// the page to itself.
        /// </summary>
        private void InitializeBaseFunctions()
        {
            InitializeComponent();

            OfferTypes = new List<string>
            {
                "Поставить лайк",
                "Добавить в друзья",
                "Вступить в группу",
                "Прокомментировать",
                "Сделать репост"
            };

            PricesPerExe = new List<int>(GetArrayOfPrices());

            GenderSource = new List<string>
            {
                "Мой контент для всех",
                "Контент для женщин",
                "Контент для мужчин"
            };

            #region Command

            // Each invocation inverts the visibility of six advanced controls, so repeated taps
            // alternate between shown and hidden.
            ExpandAdvancedCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TargetingPicker.IsVisible = !TargetingPicker.IsVisible;
                    IntervalSlider.IsVisible = !IntervalSlider.IsVisible;
                    CommentEntry.IsVisible = !CommentEntry.IsVisible;

                    IntervalLabel.IsVisible = !IntervalLabel.IsVisible;
                    CommentEntryDiscription.IsVisible = !CommentEntryDiscription.IsVisible;
                    IntervalSliderDiscription.IsVisible = !IntervalSliderDiscription.IsVisible;

                    CollapseChar = CollapseChar == "\uF13A" ? "\uF139" : "\uF13A";
                    OnPropertyChanged(nameof(CollapseChar));

                    // The visibility changes alter the content size, so the layout is forced to
                    // re-measure the expander area.
                    ScrollViewExpander.ForceLayout();
                });
            });
            // Fetches help text from the server and shows it; any failure, including no
            // connection, shows one fixed apology instead.
            OrderSupportRequestedCommand = new Command(async () =>
            {
                try
                {
                    var result = await global::Utils.GetCreatingTaskHelpRequest.GetCreatingTaskHelp(MainMdp.MainUri);
                    await DisplayAlert("Помощь", result, "ок");
                }
                catch (Exception)
                {
                    await DisplayAlert("Возникли трудности", "Не удалось подключиться к серверу AnyBoost, если у вас стабильное подключение к интернету, пожалуйста, подождите немного, скорее всего сервис на техническом обслуживании. Приносим свои извинения за неудобства ❤️", "Ок");
                  
                }
            });

            #endregion

            // Set last, after the lists are assigned. Those properties raise no change
            // notifications, so the bindings must first read them here.
            BindingContext = this;
        }

        public VkCreateTask()
        {
            InitializeBaseFunctions();

            // Index 0 is the first GenderSource entry, the content-for-everyone option.
            TargetingPicker.SelectedIndex = 0;

        }

        /// <summary>
        /// Creates VkCreateTask based on parameters. Used for previously created task
        /// </summary>
        public VkCreateTask(OfferType offerType, int requestedCount, decimal pricePerExe, string link, int intervals,
            string comment, Gender gender)
        {
            InitializeBaseFunctions();

            // Setting the type first raises TypesPicker_SelectedIndexChanged, which rebuilds the
            // price items for that type before the price lookup below.
            TypesPicker.SelectedIndex = (int) offerType - 1;
            CountEntry.Text = requestedCount.ToString();
            // The price is truncated to an int and matched as text against the picker items. For
            // example, 4.9 becomes "4". A price outside the rebuilt list gives IndexOf -1, so no
            // price is selected.
            PricesPicker.SelectedIndex = PricesPicker.Items.IndexOf(((int) pricePerExe).ToString());
            LinkEntry.Text = link;
            // Setting the slider raises OnValueChanged, which copies the value into
            // IntervalMinutes.
            IntervalSlider.Value = intervals;
            CommentEntry.Text = comment;
            TargetingPicker.SelectedIndex = (int) gender;
        }

        #endregion

        #region Фнкции для работы интерфейса

        /// <summary>
        /// Returns consecutive integers from firstPrice up to 10 inclusive. For example, firstPrice
        /// 4 gives length 7 and the values 4 to 10, and the default 0 gives 0 to 10.
        /// </summary>
        private static int[] GetArrayOfPrices(int firstPrice = 0)
        {
            var array = new int[11 - firstPrice];
            for (var i = 0; i < array.Length; i++)
            {
                array[i] = firstPrice;
                firstPrice += 1;
            }

            return array;
        }

        private void CountEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A single non-digit anywhere clears the whole text rather than stripping it. Setting
            // Text raises this handler again with an empty string, which then passes both checks.
            var currentText = CountEntry.Text;
            // Prevent non-digits
            for (var i = 0; i < currentText.Length; i++)
                if (!char.IsDigit(currentText[i]))
                    CountEntry.Text = string.Empty;

            // Prevent 0 in first
            if (CountEntry.Text == "0")
                CountEntry.Text = string.Empty;
            // Called after the cleanup so the total reflects the text that was actually kept.
            UpdateTotalPriceText();
        }

        #endregion

        /// <summary>
        /// Отправляет запрос на создание нового заказа.
        /// </summary>
        private async void StartButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                StartingIndicator.IsRunning = true;
                // Returns early when a field is missing; the finally block still stops the
                // indicator.
                if (!await AllFieldsAreFilled())
                    return;

                #region ConvertCheck

                try
                {
                    // Digits-only text can still exceed int range, for example "99999999999". That
                    // case is cleared, and the validation is re-run so focus moves to the
                    // now-empty count field.
                    Convert.ToInt32(CountEntry.Text);
                }
                catch (Exception)
                {
                    CountEntry.Text = string.Empty;
                    await AllFieldsAreFilled();
                    return;
                }
                #endregion
                // Budget is price times count, for example 5 coins × 20 executions = 100.
                // Targeting index 1 maps to WOMAN, 2 to MAN, and anything else to ALL.
                var offerDto = new OfferDto
                {
                    Currency = PaymentCurrency.InAppCurr,
                    Comment = CommentEntry.Text,
                    PricePerExe = Convert.ToDecimal(PricesPicker.SelectedItem),
                    Link = LinkEntry.Text,
                    RequestedCount = Convert.ToInt32(CountEntry.Text),
                    UserId = MainMdp.Client.Id,
                    Type = (OfferType)(TypesPicker.SelectedIndex + 1),
                    Budget = Convert.ToDecimal(PricesPicker.SelectedItem) * Convert.ToDecimal(CountEntry.Text),
                    DateCompleted = null,
                    GenderTargeting = TargetingPicker.SelectedIndex == 1 ? Gender.WOMAN : TargetingPicker.SelectedIndex == 2 ? Gender.MAN : Gender.ALL,
                    IntervalRules = IntervalMinutes
                };
                // Checked on the built DTO, before any network call, so a too-low price never
                // reaches the server.
                if (!await CheckMinPrices(offerDto))
                    return;
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + MainMdp.Client.JwtToken);
                    var response = await client.PostAsJsonAsync($"{MainMdp.BASEADDRESS}CreateTask/", offerDto);
                    if (response.IsSuccessStatusCode)
                    {
                        // Fired only on a success status, before the server's response text is
                        // shown, so other parts of the app can refresh the balance.
                        MainMdp.BalanceChanged.Invoke();
                        var result = await response.Content.ReadAsStringAsync();
                        await DisplayAlert("Создание заказа", result, "Ок!");
                    }
                    else
                        await DisplayAlert("Создание заказа",
                            MainMdp.SERVERERRORMESSAGE,
                            "Ок");
                }
                // Runs whether or not the request succeeded. A balance below 10 offers to open the
                // in-app purchases page.
                if (MainMdp.Client.InAppCurrencyBalance < 10)
                {
                    if (await DisplayAlert("Монеты", "У вас осталось мало монет, хотите пополнить баланс прямо сейчас?", "Пополнить", "Не нужно"))
                        MainMdp.ChangeDetailRequested.Invoke(typeof(InAppPurchases), "Пополнение баланса");
                }
            }
            catch
            {
                // Any exception, including a network failure or a failing Convert in the DTO
                // initializer, ends with the generic server error message.
                await DisplayAlert("Возникли трудности", MainMdp.SERVERERRORMESSAGE, "Ок");
            }
            finally
            {
                StartingIndicator.IsRunning = false;
            }
        }

        private async Task<bool> CheckMinPrices(OfferDto offerDto)
        {
            // Per-type minimums are Friend 5, Group 5, Comment 4, Repost 4 and Like 2. These are
            // the same numbers TypesPicker_SelectedIndexChanged uses as list starts for the
            // matching labels.
            if ((offerDto.Type == OfferType.Friend && offerDto.PricePerExe < 5) || offerDto.Type == OfferType.Comment && offerDto.PricePerExe < 4 || offerDto.Type == OfferType.Group && offerDto.PricePerExe < 5 || offerDto.Type == OfferType.Like && offerDto.PricePerExe < 2 || offerDto.Type == OfferType.Repost && offerDto.PricePerExe < 4)
            {
                await DisplayAlert("Минимальные награды", "Вы поставили слишком низкую награду." +
                                                          "\nМинимальные значения:" +
                                                          "\nДобавить в друзья - 5 монет" +
                                                          "\nВступить в группу - 5 монет" +
                                                          "\nКомментарий - 4 монеты" +
                                                          "\nЛайк - 2 монеты" +
                                                          "\nРепост - 4 монеты" +
                                                          "\nЧем выше цена - тем быстрее будет выполяться ваш заказ.", "Ок");
                PricesPicker.Focus();
                return false;
            }

            return true;
        }
        /// <summary>
        /// Checks in a fixed order: authorization, type, count, price, link. It focuses the first
        /// missing control and returns false. Comment, interval and targeting are optional.
        /// </summary>
        private async Task<bool> AllFieldsAreFilled()
        {
            if (!MainMdp.Client.Authorized)
            {
                // Whatever the user answers, the result is false; agreeing only navigates to the
                // sign-in page.
                if (await DisplayAlert("Не авторизован", "Чтобы создать заказ, вам нужно войти в ваш аккаунт AnyBoost. Если у вас ещё нет аккаунта, вы можете зарегистрироваться и получить стартовый запас монет. Авторизоваться?", "Авторизоваться", "Отмена"))
                    MainMdp.ChangeDetailRequested.Invoke(typeof(SignInPage), "Вход");
                return false;
            }
            if (TypesPicker.SelectedItem == null)
            {
                TypesPicker.Focus();
                return false;
            }

            if (string.IsNullOrWhiteSpace(CountEntry.Text))
            {
                CountEntry.Focus();
                return false;
            }

            if (PricesPicker.SelectedItem == null)
            {
                PricesPicker.Focus();
                return false;
            }

            if (string.IsNullOrWhiteSpace(LinkEntry.Text))
            {
                LinkEntry.Focus();
                return false;
            }



            return true;
        }

        /// <summary>
        /// Устанавливает фокус на TypesPicker, если пользователь сразу нажал на PricesPicker.
        /// </summary>
        private void PricesPicker_Focused(object sender, FocusEventArgs e)
        {
            // The price list depends on the type, so choosing a price before a type would use the
            // unfiltered 0 to 10 list.
            if (TypesPicker.SelectedItem == null)
            {
                PricesPicker.Unfocus();
                TypesPicker.Focus();
            }
        }

        private void TypesPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list start for each index follows the OfferTypes order: 2, 5, 5, 4, 4. Any other
            // index, such as -1 after clearing, gives 0 to 10.
            switch (TypesPicker.SelectedIndex)
            {
                case 0:
                    PricesPerExe = new List<int>(GetArrayOfPrices(2));
                    break;
                case 1:
                    PricesPerExe = new List<int>(GetArrayOfPrices(5));
                    break;
                case 2:
                    PricesPerExe = new List<int>(GetArrayOfPrices(5));
                    break;
                case 3:
                    PricesPerExe = new List<int>(GetArrayOfPrices(4));
                    break;
                case 4:
                    PricesPerExe = new List<int>(GetArrayOfPrices(4));
                    break;
                default:
                    PricesPerExe = new List<int>(GetArrayOfPrices());
                    break;
            }

            PricesPicker.ItemsSource = PricesPerExe;
        }

        private void PricesPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateTotalPriceText();
        }

        private void UpdateTotalPriceText()
        {
            try
            {
                // When the count is empty or no price is selected, the text resets to the
                // zero-price text.
                if (string.IsNullOrWhiteSpace(CountEntry.Text) || PricesPicker.SelectedItem == null)
                {
                    TotalPriceMainText = "Цена 0";
                    return;
                }
                
                try
                {
                    // For example, count "20" and price 5 give "20(исполнений) x 5(монет) = 100 ".
                    TotalPriceMainText = $"{Convert.ToDouble(CountEntry.Text)}(исполнений) x {Convert.ToDouble(PricesPicker.SelectedItem)}(монет) = {Convert.ToDouble(CountEntry.Text) * Convert.ToDouble(PricesPicker.SelectedItem)} ";
                }
                catch
                {
                    TotalPriceMainText = "Цена 0";
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                // Raised in finally, so the bound label also updates on the early-return path.
                OnPropertyChanged(nameof(TotalPriceMainText));
            }
        }

        private void IntervalSlider_OnDragCompleted(object sender, EventArgs e)
        {
            // Convert.ToInt32 on a double rounds to the nearest integer, with ties going to even:
            // 2.5 gives 2 and 3.5 gives 4.
            IntervalMinutes = Convert.ToInt32(IntervalSlider.Value);
            OnPropertyChanged(nameof(IntervalMinutes));
        }

        private void IntervalSlider_OnValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Updates on every value change, so IntervalMinutes tracks the slider while dragging
            // as well as when the drag completes.
            IntervalMinutes = Convert.ToInt32(e.NewValue);
            OnPropertyChanged(nameof(IntervalMinutes));
        }
    }
}
