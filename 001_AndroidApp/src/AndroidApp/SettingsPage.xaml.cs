/*
 * Settings screen that lets the signed-in client change a password, sign out, unlink a VK account
 * and pick a light or dark theme. The constructor reads MainMdp.Client to lock the password form
 * when the account has neither an email nor an Apple sign-in. It also builds three show/hide
 * commands and binds the page to itself so the XAML can reach them. Click handlers ask for
 * confirmation before any destructive call and report results through alerts or pop-ups. Theme
 * switches apply the theme, refresh the label highlight and store the choice under the "UserTheme"
 * preference.
 */
using AndroidApp.Controls;
using Helpers;
using AndroidApp.PlatformDepended;
using Rg.Plugins.Popup.Services;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using YandexMetricaPCL;

namespace AndroidApp
{
    public partial class SettingsPage : ContentPage
    {
        public ICommand ShowNewPassCommand { get; set; }
        public ICommand ShowRepeatPassCommand { get; set; }
        public ICommand ShowOldPassCommand { get; set; }

        /// <summary>
        /// Set once in the constructor from the client: ShowChangingPassForAppleUser is true only
        /// for accounts not signed in with Apple, and IsAppleUser is its inverse.
        /// </summary>
        public bool ShowChangingPassForAppleUser { get; set; }
        public bool IsAppleUser { get; set; }

        public SettingsPage()
        {
            InitializeComponent();

            // With no email and no Apple sign-in, the three fields become read-only, the submit
            // button is disabled and the title shrinks into an explanation.
            if (String.IsNullOrWhiteSpace(MainMdp.Client.Email) && !MainMdp.Client.IsSignedWithApple)
            {
                PreviousPass.IsReadOnly = true;
                NewPass.IsReadOnly = true;
                RepeatPass.IsReadOnly = true;

                AcceptChanging.IsEnabled = false;

                TitleLabel.Margin = 0;
                TitleLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                TitleLabel.Text = "Изменение пароля недоступно: для аккаунта не заданы адрес эл. почты и пароль";
            }

            ShowChangingPassForAppleUser = !MainMdp.Client.IsSignedWithApple;
            IsAppleUser = MainMdp.Client.IsSignedWithApple;

            // Each command flips IsPassword on one entry and swaps its image in the same branch,
            // so the icon stays paired with the masking state.
            ShowOldPassCommand = new Command(() =>
            {
                if (PreviousPass.IsPassword)
                {
                    HideOldImage.Source = "hide2128.png";
                    PreviousPass.IsPassword = false;
                }
                else if (!PreviousPass.IsPassword)
                {
                    HideOldImage.Source = "hide128.png";
                    PreviousPass.IsPassword = true;
                }
            });

            ShowNewPassCommand = new Command(() =>
            {
                if (NewPass.IsPassword)
                {
                    HideNewImage.Source = "hide2128.png";
                    NewPass.IsPassword = false;
                }
                else if (!NewPass.IsPassword)
                {
                    HideNewImage.Source = "hide128.png";
                    NewPass.IsPassword = true;
                }
            });

            ShowRepeatPassCommand = new Command(() =>
            {
                if (RepeatPass.IsPassword)
                {
                    HideRepeatImage.Source = "hide2128.png";
                    RepeatPass.IsPassword = false;
                }
                else if (!RepeatPass.IsPassword)
                {
                    HideRepeatImage.Source = "hide128.png";
                    RepeatPass.IsPassword = true;
                }
            });

            // Assigned after the flags and commands are set, because these auto-properties raise
            // no change notification and bindings read them only when the context is applied.
            BindingContext = this;
            RecognizeAndMarkCurrentTheme();
        }

        async void LogOutButton_Clicked(object sender, EventArgs e)
        {
            var answer = await DisplayAlert("Необходимо подтвердить действие", "Вы действительно хотите выйти из своего RennoRio аккаунта?", "Выйти", "Нет");

            // A cancelled dialog returns here, so LogOutRequested runs only after an explicit
            // confirmation.
            if (!answer) return;

            MainMdp.LogOutRequested();
        }

        async void AcceptChanging_Clicked(object sender, EventArgs e)
        {
            // The first check requires all three fields to be non-blank, and the second requires
            // the new and repeated passwords to match exactly. Only then is the server called.
            if (string.IsNullOrWhiteSpace(PreviousPass.Text) || string.IsNullOrWhiteSpace(NewPass.Text) || string.IsNullOrWhiteSpace(RepeatPass.Text))
            {
                await DisplayAlert("Ошибка", "Не все требуемые для смены пароля поля заполнены", "Ок");
                return;
            }

            if (NewPass.Text != RepeatPass.Text)
            {
                await DisplayAlert("Ошибка", "Новые пароли не совпадают", "Ок");
                return;
            }

            // Whatever string ChangePassword returns is shown as-is, so success and failure end in
            // the same alert.
            string message = await Helper.ChangePassword(PreviousPass.Text, NewPass.Text, MainMdp.Client.Email, MainMdp.MainUri);
            await DisplayAlert("Смена пароля", message, "Ок");
        }

        async void ForgetMyVkButton_Clicked(object sender, EventArgs e)
        {
            // Without an email the unlink is refused first. A VkId of 0 means nothing is linked,
            // and only after both checks is the user asked to confirm.
            if (String.IsNullOrWhiteSpace(MainMdp.Client.Email))
            {
                await DisplayAlert("Не привязан подтверждённый email", "Сейчас нельзя отвязать ВК аккаунт: это удалит RennoRio аккаунт, email и пароль для него не заданы.", "Ок");
                return;
            }

            if (MainMdp.Client.VkId == 0)
            {
                await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Не привязан VK", $"Пока отвязывать нечего - вы не привязывали VK аккаунт к этому RennoRio аккаунту."), true);
                return;
            }

            var answer = await DisplayAlert("Необходимо подтвердить действие", "Это действие отвяжет VK аккаунт от текущего аккаунта RennoRio. Отвязать?", "Отвязать", "Нет");

            if (!answer) return;

            bool isForgot = await MainMdp.Client.ForgetVk();

            // On success, platform cookies are cleared through ICookieCleaner before the
            // confirmation pop-up is shown.
            if (isForgot)
            {
                DependencyService.Get<ICookieCleaner>().ClearCookies();
                await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Готово!", "Теперь к этому RennoRio аккаунту снова можно привязать VK аккаунт"));
            }

            if (!isForgot)
            {
                await PopupNavigation.Instance.PushAsync(new DisplayAlertPopUpPage("Не удалось", $"Не удалось отвязать VK аккаунт от этого RennoRio аккаунта: возможно вы привязали к нему email, но не подтвердили его. На указанную вами почту было отправлено сообщение для подтверждения. Пожалуйста, если вам нужна помощь, обратитесь в поддержку, вам обязательно помогут."));
            }
        }

        /// <summary>
        /// Marks the active theme label white and dims the other. For any other RequestedTheme
        /// value, such as Unspecified, neither branch runs and the colors stay as they were.
        /// </summary>
        void RecognizeAndMarkCurrentTheme()
        {
            if (Application.Current.RequestedTheme == OSAppTheme.Light)
            {
                DaylightLabel.TextColor = Color.White;
                NightLabel.TextColor = Color.Gray;
            }

            if (Application.Current.RequestedTheme == OSAppTheme.Dark)
            {
                DaylightLabel.TextColor = Color.Gray;
                NightLabel.TextColor = Color.White;
            }
        }

        void SwitchToLight(object sender, EventArgs e)
        {
            // The steps run in order: apply the theme, refresh the labels, store the enum name as
            // text ("Light"), then report an analytics event.
            Application.Current.UserAppTheme = OSAppTheme.Light;
            RecognizeAndMarkCurrentTheme();

            Preferences.Set("UserTheme", OSAppTheme.Light.ToString());
            YandexMetrica.Implementation.ReportEvent("Switched to Light");
        }

        void SwitchToNight(object sender, EventArgs e)
        {
            // Same sequence as SwitchToLight, storing "Dark".
            Application.Current.UserAppTheme = OSAppTheme.Dark;
            RecognizeAndMarkCurrentTheme();

            Preferences.Set("UserTheme", OSAppTheme.Dark.ToString());
            YandexMetrica.Implementation.ReportEvent("Switched to Dark");
        }
    }
}
