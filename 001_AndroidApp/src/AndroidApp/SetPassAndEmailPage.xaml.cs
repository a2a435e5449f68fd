/*
 * Asks the user to confirm the typed email, sends it with the password through MainMdp.Client,
 * shows the returned text, then navigates home.
 */
using System;
using Xamarin.Forms;

namespace AndroidApp
{
    public partial class SetPassAndEmailPage : ContentPage
    {
        public SetPassAndEmailPage()
        {
            InitializeComponent();
        }
        private async void SetEmailButton_Clicked(object sender, EventArgs e)
        {
            // DisplayAlert returns false when the cancel button is pressed, so nothing is sent.
            if (!await DisplayAlert("Необходимо подтверждение", "Пожалуйста, подтвердите что введённый адрес электронной почты написан верно:\n" + EmailTextBox.Text + ".\n\n", "Всё верно!", "Отмена"))
                return;
            string Res= await MainMdp.Client.SetEmailAndPassword(EmailTextBox.Text, PasswordTextBox.Text);
            await Application.Current.MainPage.DisplayAlert("Установка email", Res,"Ок");
            // Runs whatever text came back, so navigation does not depend on the result.
            MainMdp.ChangeDetailRequested.Invoke(typeof(HomePage), "Главная страница");
        }
    }
}
