/*
 * Holds the editable state of an account registration page: an invitation code and an error
 * message that raise change notifications for data binding, plus a static flag visible to all
 * instances.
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

    public class AccountRegisterViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string invitationCode;

        public string InvitationCode
        {
            get => invitationCode;
            // Stores the value first and then notifies, so a binding that rereads the property on
            // the event gets the new value; with no subscribers, the null-conditional call does
            // nothing.
            set { invitationCode = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InvitationCode))); }
        }

        private string errorMessage;

        public string ErrorMessage
        {
            get => errorMessage;
            set { errorMessage = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ErrorMessage))); }
        }

        /// <summary>
        /// Static, so one value is shared by every instance and by any code in the app, not held
        /// per page.
        /// </summary>
        public static bool IsRegisterByCodeRequestFinished { get; set; }
    }
}
