/*
 * Lists the top-up products for sale, buys the one the user taps, and redeems store purchases that
 * were never credited. Product ids come from the app's server, and prices and names come from the
 * store. A purchase is consumed only after the server accepts it, so one the server rejected stays
 * visible to the store. All three paths share one static semaphore, and each connects to and
 * disconnects from the billing service inside it. A tap on an item ends by calling
 * FindAllLostPurchases to retry any purchase that is still unconsumed.
 */
using DataTransferObjectsLib;
using Plugin.InAppBilling;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using YandexMetricaPCL;
using Newtonsoft.Json;
using System.Threading;

namespace AndroidApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InAppPurchases : ContentPage
    {
        /// <summary>
        /// The page binds to this collection, so each item added during loading appears in the list
        /// as it arrives.
        /// </summary>
        public ObservableCollection<TopUp> TopUpList { get; set; }

        /// <summary>
        /// Static with a count of one, so the loader, the purchase handler and the lost-purchase
        /// scan never hold a billing connection at the same time, even across page instances.
        /// </summary>
        private static SemaphoreSlim ss = new SemaphoreSlim(1, 1);

        public InAppPurchases()
        {
            InitializeComponent();

            TopUpList = new ObservableCollection<TopUp>();
            // Started without awaiting, so the constructor returns at once and the list fills in
            // later.
            LoadItemsAsync();
            BindingContext = this;
        }

        private async void LoadItemsAsync()
        {
            // Set before the first await so the refresh spinner shows while the semaphore is
            // awaited and the calls run.
            IAPList.IsRefreshing = true;
            IInAppBilling billing = CrossInAppBilling.Current;
            try
            {
                await ss.WaitAsync();

                // The server decides which product ids are offered, and the store is then asked
                // only about those ids.
                var result = await GetListOfProducts.GetListOfProductsAsync(MainMdp.Client.Id, MainMdp.MainUri, MainMdp.Client.JwtToken);

                var success = await billing.ConnectAsync(true);

                if (!success)
                {
                    await DisplayAlert("Ошибка", "Не удалось загрузить список пополнений\n\nВозможно, проблемы с подключением к магазину приложений.", "Ок");
                    return;
                }

                // Ordered by price in micros, so the most expensive top-up is listed first.
                var prices = (await billing.GetProductInfoAsync(ItemType.InAppPurchase, result.ToArray())).OrderByDescending(price => price.MicrosPrice);
                int count = prices.Count();

                foreach (var price in prices)
                {
                    // Payload and CountOfCoins drop the first five characters of the product id.
                    // For an id made of a five-character prefix and then 250, they become 250 and
                    // +250. An id shorter than five characters makes Remove throw, which stops the
                    // loop with the list only partly filled.
                    TopUpList.Add(new TopUp()
                    {
                        Discription = price.Description,
                        Name = price.Name,
                        Id = price.ProductId,
                        Price = price.LocalizedPrice ?? "",
                        Payload = price.ProductId.Remove(0, 5),
                        CountOfCoins = "+" + price.ProductId.Remove(0, 5)
                    });
                    count--;

                }
            }
            catch (InAppBillingPurchaseException)
            {

            }
            catch (Exception) { }
            finally
            {
                // Runs on every exit, including the failed-connection return, so the next holder
                // of the semaphore starts from a disconnected client.
                await billing.DisconnectAsync();
                IAPList.IsRefreshing = false;
                ss.Release();
            }

        }

        /// <summary>
        /// Ищет все покупки
        /// НЕ ПРОВЕРЕННЫЕ
        /// </summary>
        public static async Task FindAllLostPurchases()
        {
            try
            {
                await ss.WaitAsync();
                IInAppBilling billing = CrossInAppBilling.Current;
                var success = await billing.ConnectAsync(true);

                if (!success)
                {
                    return;
                }

                // Only purchases that are not null, not cancelled, refunded or pending, and not
                // yet consumed are sent. Each one sent successfully is then consumed, so it is not
                // found again on the next scan.
                var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
                int count = purchases.Count();

                foreach (var purch in purchases)
                {
                    if (purch != null && purch.State != PurchaseState.Canceled && purch.State != PurchaseState.Refunded && purch.State != PurchaseState.Pending && purch.ConsumptionState == ConsumptionState.NoYetConsumed)
                    {
                        var dto = new PurchaseDto()
                        {
                            GoogleInternalPurchaseId = purch.Id,
                            Payload = 0,
                            PurchToken = purch.PurchaseToken,
                            PurchasingState = purch.State.ToString(),
                            DatePurchased = purch.TransactionDateUtc,
                            UserId = MainMdp.Client.Id,
                            ProductId = purch.ProductId,
                            FromStore = Device.RuntimePlatform == Device.Android ? FromStore.Google :
                                Device.RuntimePlatform == Device.iOS ? FromStore.Apple :
                                FromStore.Any
                        };

                        // If sending fails, the purchase stays unconsumed and is picked up again
                        // the next time this scan runs.
                        bool succesfullySent = await SendInAppPurchToServer.TopUpPurchased(dto, MainMdp.MainUri, MainMdp.Client.JwtToken);
                        if (succesfullySent)
                        {
                            await CrossInAppBilling.Current.ConsumePurchaseAsync(purch.ProductId, purch.PurchaseToken);
                            YandexMetrica.Implementation.ReportEvent("Succesfully found lost purchase!\n\n" + JsonConvert.SerializeObject(dto));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
                ss.Release();
            } 
        }

        private async void IAPList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as TopUp;
            // Setting SelectedItem to null in the finally block raises this event again with a
            // null item, and that second call returns here.
            if (item == null)
            {
                return;
            }

            try
            {
                await ss.WaitAsync();

                string productId = item.Id;
                var success = await CrossInAppBilling.Current.ConnectAsync(true);
                if (!success)
                {
                    await DisplayAlert("Ошибка", "Возможно, нет соединения с интернетом", "Ок");
                    return;
                }

                var purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, ItemType.InAppPurchase, null);
                if (purchase == null)
                {
                    // The store returned no purchase, which this code treats as the user
                    // cancelling.
                    await DisplayAlert("Отменено", "Покупка не совершена", "Ок");
                    return;
                }

                //если до сюда дошло, значит покупка прошла, нужно занести в бд и это потребить
                PurchaseDto dto = new PurchaseDto()
                {
                    GoogleInternalPurchaseId = purchase.Id,
                    Payload = 0,
                    PurchToken = purchase.PurchaseToken,
                    PurchasingState = purchase.State.ToString(),
                    DatePurchased = purchase.TransactionDateUtc,
                    UserId = MainMdp.Client.Id,
                    ProductId = purchase.ProductId,
                    Price = item.Price,
                    FromStore = Device.RuntimePlatform == Device.Android ? FromStore.Google :
                                Device.RuntimePlatform == Device.iOS ? FromStore.Apple :
                                FromStore.Any
                };

                //отправка на сервер
                bool succesfullySent = await SendInAppPurchToServer.TopUpPurchased(dto, MainMdp.MainUri, MainMdp.Client.JwtToken);

                if (succesfullySent)
                {
                    //только после подтверждения, потребляем товар
                    await CrossInAppBilling.Current.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken);

                }
                else if(!succesfullySent)
                {
                    // A failed send is reported with the whole DTO, and the purchase stays
                    // unconsumed for FindAllLostPurchases to retry.
                    YandexMetrica.Implementation.ReportEvent("Couln't send InAppPurchase to server\n\n" + JsonConvert.SerializeObject(dto));
                }

                //Если после вызова CrossInAppBilling.Current.ConsumePurchaseAsync произойдет ошибка, то в последствии его можно найти в списке невыполненных транзакций

                await DisplayAlert("Пополнение", "Спасибо! Ваш аккаунт будет пополнен в течение нескольких секунд", "Ок");

                MainMdp.BalanceChanged.Invoke();
            }
            catch
            {
            }
            finally
            {
                // Clearing the selection lets the same item be tapped again for another purchase.
                IAPList.SelectedItem = null;
                await CrossInAppBilling.Current.DisconnectAsync();
                // The semaphore must be released before the scan below, because that scan waits on
                // the same one-slot semaphore and would block forever if this handler still held
                // it.
                ss.Release();

                await FindAllLostPurchases();
            }
        }
    }
}
