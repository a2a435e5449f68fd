/*
 * Binding context for the email page, exposing an email address, an error message and a static
 * flag shared by every instance.
 */
namespace AndroidApp
{
    using System.ComponentModel;

    using Xamarin.Forms;

    using DataTransferObjectsLib;

    using Contracts;
    using Rg.Plugins.Popup.Services;
    using Xamarin.Essentials;

    using DTO = DataTransferObjectsLib.DataTransferObjects;
    using Newtonsoft.Json;
    using BoosterXamarinClientLib;

    using Utils;

    using Encryption;

    public class SetEmailViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string emailAddress;

        /// <summary>
        /// An auto-property, so assigning it raises no PropertyChanged event.
        /// </summary>
        public string EmailAddress { get; set; }

        private string errorMessage;

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Static: one value for the whole app, not one per page.
        /// </summary>
        public static bool IsEmailSetRequestFinished { get; set; }
    }
}
