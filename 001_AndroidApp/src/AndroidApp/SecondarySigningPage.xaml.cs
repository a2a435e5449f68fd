/*
 * Login page that checks both fields are filled, shows the activity indicator, and signs in
 * through Client_Xamarin.InitializeClient, storing the result in the shared MainMdp.Client. A
 * non-blank JWT triggers MainMdp.LogInStateChanged and saves the user info to disk. The page also
 * opens the registration page and asks for an email to send a password reset through
 * Helper.ResetPassword at MainMdp.MainUri.
 */
using Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SecondarySigningPage : ContentPage
    {
        public ActivityIndicator ai { set; get; }
        public SecondarySigningPage()
        {
            InitializeComponent();
            ai = indicator;

            BindingContext = this;
        }

        private async void LogIn_Button_Clicked(object sender, EventArgs e)
        {
            // A blank field gets focus and the handler stops before any network call, with the
            // login field checked first.
            if (string.IsNullOrWhiteSpace(LoginTextBox.Text))
            {
                LoginTextBox.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(PasswordTextBox.Text))
            {
                PasswordTextBox.Focus();
                return;
            }

            ai.IsRunning = true;

            try
            {
                // If InitializeClient throws, MainMdp.Client keeps its old value.
                MainMdp.Client = await Client_Xamarin.InitializeClient(LoginTextBox.Text, PasswordTextBox.Text);
                if (!string.IsNullOrWhiteSpace(MainMdp.Client.JwtToken))
                { MainMdp.LogInStateChanged(); MainMdp.Client.WriteUserInfoOnDisk(); }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ошибка", ex.Message, "Ок");
            }

            // This is reached after both success and a caught failure, so the indicator always
            // stops.
            ai.IsRunning = false;
        }

        private async void RegisterPageRequest_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RegisterPage(), true);
        }

        private async void ResetPasswordLabel_Clicked(object sender, EventArgs e)
        {
            try
            {
                var email = await DisplayPromptAsync("Сброс пароля", "На этот почтовый адрес придёт ссылка для сброса пароля: ",
                  "Ок", "Отмена", "Введите свой email", -1, Keyboard.Email);
                // Cancelling the prompt or leaving it blank ends here without sending a request.
                if (string.IsNullOrWhiteSpace(email)) return;
                var res = await Helper.ResetPassword(MainMdp.MainUri, email);
                await DisplayAlert("Сброс пароля", res, "Ок");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ошибка", ex.Message + " " + ex.StackTrace, "ок");
            }
        }
    }
}
