/*
 * Keeps a status message and its color for data binding, and raises PropertyChanged on the main
 * thread only when a value actually changes. Each state method sets text and color together, so a
 * bound view can get two notifications per call. Some colors are fixed Xamarin.Forms colors and
 * others are read from Application.Current.Resources by key.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace AndroidApp
{
    public class ModerationStatus : INotifyPropertyChanged
    {

        public ModerationStatus()
        {
            TextStatus = "Здесь будет отображаться статус крайнего выполненного задания.";
            // Application.Current must already hold a "TextColor" resource when this object is
            // built, or the indexer lookup fails.
            ColorStatus = (Color)Application.Current.Resources["TextColor"];
        }

        public string TextStatus
        {
            set
            {
                // Assigning the same text again raises no event, for example when
                // SetModerationState is called twice with the same id.
                if( moderationStatus != value)
                {
                    moderationStatus = value;

                    OnPropertyChanged(nameof(TextStatus));
                }
            }
            get => moderationStatus;
        }

        private string moderationStatus;

        public Color ColorStatus
        {
            set
            {
                if(colorStatus != value)
                {
                    colorStatus = value;

                    OnPropertyChanged(nameof(ColorStatus));
                }
            }
            get => colorStatus;
        }

        private Color colorStatus;

        public void SetModerationState(int offerId)
        {
            TextStatus = $"Задание №{offerId} проверяется...";
            ColorStatus = Color.LightYellow;
        }

        public void FailedState(int offerId)
        {
            TextStatus = $"Задание №{offerId} не выполнено";
            ColorStatus = (Color)Application.Current.Resources["LightPink"];
        }

        public void SetCustomStatus(string text)
        {
            TextStatus = text;
            // This uses the built-in LightGreen, while Completed reads the "LightGreen" resource,
            // so the two shades may differ.
            ColorStatus = Color.LightGreen;
        }

        public void Completed(int offerId)
        {
            TextStatus = $"Задание №{offerId} выполнено! Награда начислена";
            ColorStatus = (Color)Application.Current.Resources["LightGreen"];
        }

        public void SetDefaultModerationStatus()
        {
            TextStatus = $"Нажмите кнопку снизу чтобы получить задания\nПосле выполненения задания вернитесь «назад», задание будет автоматически проверено\nВыбирайте задание, здесь будет отображаться его статус.";
            ColorStatus = (Color)Application.Current.Resources["TextColor"];
        }


        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string prop = "")
        {

            // Moves the event onto the UI thread, so the setters can run from background work, but
            // handlers fire after the setter has already returned.
            Device.BeginInvokeOnMainThread(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
            });
        }

    }
}
