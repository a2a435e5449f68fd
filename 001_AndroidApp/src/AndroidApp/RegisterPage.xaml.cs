/*
 * Runs a registration form. A bound help command shows the password rules and can open a mail
 * client to contact support. The register button validates the entries, awaits
 * Client_Xamarin.Register and shows the text it returns. StartAi and StopAi bracket the request so
 * the button cannot be pressed again while it is pending, and both marshal their changes to the
 * main thread.
 */
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        public ICommand GetRegisterSupport { get; set; }

        public RegisterPage()
        {
            InitializeComponent();
            GetRegisterSupport = new Command(async () => 
            {
                // DisplayAlert returns true only for the first button, which offers to write to
                // support.
                if (await DisplayAlert("Регистрация", "Пароль должен содержать как минимум 1 цифру и 1 заглавную букву. Пароль может содержать только латиницу (английские буквы). После регистрации вам нужно будет проверить почтовый ящик, указанный при регистрации, вам придёт сообщение со ссылкой для подтверждения регистрации. Если вам понадобится помощь, пожалуйста, напишите нам в поддержку", "Написать в поддержку", "Ок"))
                {
                    // Checks that some app handles mailto URIs; if none does, a second alert sends
                    // the user to the app's chat instead.
                    if (await Launcher.CanOpenAsync(new Uri("mailto:support@helpdesk.example?subject=Помощь с регистрацией")))
                    {
                        await Launcher.OpenAsync(new Uri("mailto:support@helpdesk.example?subject=Помощь с регистрацией"));
                    }
                    else
                    {
                        await DisplayAlert("Поддержка", "Кажется, у вас нет клиента для электронной почты по умолчанию, пожалуйста, напишите ваш вопрос в общий чат приложения, мы ответим на него в кратчайшие сроки!", "Ок");
                    }
                }
            });
            // Must come after GetRegisterSupport is assigned, because the auto-property raises no
            // change notification and an earlier binding would keep a null command.
            BindingContext = this;
        }

        void StartAi()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                RegisterButton.IsEnabled = false;
                ai.IsVisible = true;
                ai.IsRunning = true;
            });
        }

        void StopAi()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                RegisterButton.IsEnabled = true;
                ai.IsVisible = false;
                ai.IsRunning = false;
            });
        }

        private async void RegisterButton_Clicked(object sender, EventArgs e)
        {
            StartAi();

            // When validation fails, no alert appears; the failing entry is focused and StopAi
            // re-enables the button.
            if (await ValidateCredentials())
            {
                string response = await Client_Xamarin.Register(FirstNameTextBox.Text, EmailTextBox.Text, PasswordTextBox.Text, PromoCodeTextBox.Text);

                await DisplayAlert("Результат", response, "Ок!");
            }

            StopAi();
        }

        /// <summary>
        /// Checks name, then email, then password, and stops at the first failure, so each click
        /// focuses one entry. Nothing is awaited, so it completes synchronously.
        /// </summary>
        async System.Threading.Tasks.Task<bool> ValidateCredentials()
        {
            if (string.IsNullOrWhiteSpace(FirstNameTextBox.Text))
            {
                FirstNameTextBox.Focus();

                return false;
            }

            // "user.example" has no '@', so the entry is cleared and refocused, while "a@" passes
            // because only the presence of '@' is checked.
            if (string.IsNullOrWhiteSpace(EmailTextBox.Text) || !EmailTextBox.Text.Contains("@"))
            {
                EmailTextBox.Text = string.Empty;

                EmailTextBox.Focus();

                return false;
            }

            if (string.IsNullOrWhiteSpace(PasswordTextBox.Text))
            {
                PasswordTextBox.Focus();

                return false;
            }

            return true;
        }

        void AnyEntryTextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
