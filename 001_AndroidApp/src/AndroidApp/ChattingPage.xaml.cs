/*
 * Shows a chat room: a Chat object supplies new messages, which are appended to a bound list and
 * scrolled into view, while authorized users can send text and report messages by tapping them.
 * OnAppearing attaches every handler and starts receiving, and OnDisappearing detaches them and
 * stops receiving, so the page reacts only while it is shown. Sending goes through the static
 * SendMessage delegate, which the send button raises. Banner events are reported to analytics, and
 * the banner's visibility follows whether an ad loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using YandexMetricaPCL;

namespace AndroidApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChattingPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and reused across appear and disappear cycles, so
        /// ReceivedMessages keeps its contents between visits.
        /// </summary>
        public Chat Chat;
        public RangeObservableCollection<Message> ReceivedMessages { get; set; }
        public ListView ListOfMessages { get; set; }
        /// <summary>
        /// Static, but a page subscribes only while it is shown, so raising it reaches only the
        /// visible page.
        /// </summary>
        public static Action<string> SendMessage;
        /// <summary>
        /// Null whenever the page is hidden, because its only handler is removed in OnDisappearing.
        /// </summary>
        private event Action ScrollRequired;
        public string TextToSend { get; set; }
        public ICommand OnSendCommand { get; set; }
        public ChattingPage()
        {
            InitializeComponent();
            
            Chat = new Chat(MainMdp.BASECHATADDRESS);
            ReceivedMessages = new RangeObservableCollection<Message>();

            ListOfMessages = MessList;
            TextToSend = string.Empty;

            // The page is its own binding context, so the XAML binds straight to TextToSend,
            // ReceivedMessages and OnSendCommand.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            Chat.MessageReceived += Chat_MessageReceived;
            SendMessage += ChattingPage_SendMessage;
            ScrollRequired += ChattingPage_ScrollRequired;

            ChatBanner.AdsLoaded += ChatBanner_AdsLoaded;
            ChatBanner.AdsFailedToLoad += ChatBanner_AdsFailedToLoad;
            ChatBanner.AdsImpression += ChatBanner_AdsImpression;
            ChatBanner.AdsClicked += ChatBanner_AdsClicked;
            ChatBanner.AdsOpened += ChatBanner_AdsOpened;
            // True is passed only when nothing has been loaded yet; on a return visit the list
            // already holds messages and false is passed.
            if (ReceivedMessages.Count == 0)
            {
                Chat.StartReceiving(true);
            }
            else
            {
                Chat.StartReceiving(false);
            }

            base.OnAppearing();
        }

        private void ChatBanner_AdsOpened(object sender, EventArgs e)
        {
            YandexMetrica.Implementation.ReportEvent("AdsOpened");
        }

        private void ChatBanner_AdsClicked(object sender, EventArgs e)
        {
            YandexMetrica.Implementation.ReportEvent("AdsClicked");
        }

        private void ChatBanner_AdsImpression(object sender, EventArgs e)
        {
            YandexMetrica.Implementation.ReportEvent("AdsImpression");
        }

        private void ChatBanner_AdsFailedToLoad(object sender, EventArgs e)
        {
            YandexMetrica.Implementation.ReportEvent("AdsFailedToLoad");
            ChatBanner.IsVisible = false;
        }

        private void ChatBanner_AdsLoaded(object sender, EventArgs e)
        {
            YandexMetrica.Implementation.ReportEvent("AdsLoaded");
            ChatBanner.IsVisible = true;
        }

        protected override void OnDisappearing()
        {
            Chat.MessageReceived -= Chat_MessageReceived;
            SendMessage -= ChattingPage_SendMessage;
            ScrollRequired -= ChattingPage_ScrollRequired;

            Chat.StopReceiving();

            ChatBanner.AdsLoaded -= ChatBanner_AdsLoaded;
            ChatBanner.AdsFailedToLoad -= ChatBanner_AdsFailedToLoad;
            ChatBanner.AdsImpression -= ChatBanner_AdsImpression;
            ChatBanner.AdsClicked -= ChatBanner_AdsClicked;
            ChatBanner.AdsOpened -= ChatBanner_AdsOpened;

            base.OnDisappearing();
        }

        /// <summary>
        /// The button is tinted while a send is in progress, and its colour is restored on every
        /// exit path.
        /// </summary>
        private async void ChattingPage_SendMessage(string text)
        {
            SendLabel.BackgroundColor = Color.FromRgb(77, 156, 215);
            // This branch returns before the try, so it restores the colour and clears the input
            // itself, then offers to open the sign-in page.
            if (!MainMdp.Client.Authorized)
            {
                SendLabel.BackgroundColor = Color.FromHex("#F22296F3");
                var login = await DisplayAlert("Не авторизован", 
                    "Для отправки сообщений в чат необходима авторизация", "Авторизоваться", "Отмена");
                if (login)
                    MainMdp.ChangeDetailRequested(typeof(SignInPage), "Вход");
          
                ChatTextInput.Text = string.Empty;
                return;
            }
            try
            {
                // Blank or whitespace text throws into the empty catch, so nothing is sent and
                // finally still restores the colour.
                if (string.IsNullOrWhiteSpace(TextToSend))
                    throw new Exception();

                // The text is copied before the entry is cleared, so the value sent does not
                // depend on what clearing the entry does to TextToSend.
                var textSave = TextToSend;
                ChatTextInput.Text = string.Empty;

                // The message carries the client's id and name and the current UTC time; a false
                // result from the chat shows a network error alert.
                if (!await Chat.SendMessage(new Message(MainMdp.Client.Id, MainMdp.Client.Name, textSave, DateTimeOffset.UtcNow), MainMdp.Client.JwtToken))
                    await DisplayAlert("Ошибка", "Не удалось отправить сообщение, возможно проблемы с сетью", "Ок");
            }
            catch (Exception)
            {
            }
            finally
            {
                SendLabel.BackgroundColor = Color.FromHex("#F22296F3");
            }
        }

        /// <summary>
        /// The scroll is posted to the main thread and targets the last message, animated only on
        /// iOS; any exception during scrolling is discarded.
        /// </summary>
        private void ChattingPage_ScrollRequired()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (ReceivedMessages.Any())
                        ListOfMessages.ScrollTo(ReceivedMessages.LastOrDefault(), ScrollToPosition.End, animated: Device.RuntimePlatform == Device.iOS);
                }
                catch
                {

                }
            });
        }

        private void Chat_MessageReceived(int count)
        {
            // Raised on the polling thread: the bound list changes on the main thread.
            var messages = Chat.GetLatestMessages(count);
            MainThread.BeginInvokeOnMainThread(() => ReceivedMessages.AddRange(messages));
            // The scroll's own main-thread post is queued after the AddRange post, so it runs once
            // the new items are in the list.
            ScrollRequired();
        }

        private void SendLabel_Focused(object sender, FocusEventArgs e)
        {
         
        }

        private void SendLabel_Clicked(object sender, EventArgs e)
        {
            ChatTextInput.Focus();
            // Focus returns to the entry first, then the current text goes out through the static
            // delegate to the visible page's handler.
            SendMessage(TextToSend);
        }

        private void ChatTextInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text changes can arrive while the page is hidden and the event has no handler.
            if (ScrollRequired == null)
                return;
            ScrollRequired();
            InvalidateMeasure();
        }

        private async void ChatTextInput_Focused(object sender, FocusEventArgs e)
        {
            
        }

        /// <summary>
        /// The tap parameter is read as the message id. Only authorized users get the confirmation
        /// prompt, and the report is sent only after they confirm. Any failure, such as a bad
        /// parameter or a failed request, ends in the empty catch without a message.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!MainMdp.Client.Authorized)
                    return;
                var taped = (TappedEventArgs) e;
                var messId = Convert.ToInt32(taped.Parameter);

                var send = await DisplayAlert("Отправить жалобу", "Отправить жалобу на это сообщение?", "Да", "Отмена");
                if (!send)
                    return;

                await ReportMessageRequest.SendReport(MainMdp.MainUri, messId, MainMdp.Client.JwtToken);
                await DisplayAlert("Спасибо!", "Жалоба принята и будет отправлена в ближайшее время. Благодарим за помощь в создании дружелюбного сообщества! ❤️", "Хорошо!");
            }
            catch
            {

            }
        }
    }
}
