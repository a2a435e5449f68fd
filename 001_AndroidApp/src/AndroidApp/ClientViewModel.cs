/*
 * Holds the display strings for one client profile and raises PropertyChanged so that bound
 * Xamarin.Forms views refresh. Each setter compares the new value with its backing field and
 * notifies only on a real change. The constructor and RestoreDefaults put back the same
 * placeholder values, so a reset looks like a fresh start. Name joins the first and last name,
 * which is why LastName raises a second notification.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace AndroidApp
{
    public class ClientViewModel : INotifyPropertyChanged
    {
        private string _email;
        private string _name;
        private string _lastName;
        private string _inAppBalance;
        private string _uniqueId;
        private string _reservedInAppBalance;
        /// <summary>
        /// The constructor sets this field directly, so no change event is raised for it there.
        /// RestoreDefaults goes through the TextAlignment setter and does notify.
        /// </summary>
        private TextAlignment _labelAlignment;

        public string ReservedInAppBalance
        {
            get => _reservedInAppBalance;
            set
            {
                if (_reservedInAppBalance != value)
                {
                    _reservedInAppBalance = value;
                    OnPropertyChanged();
                }
            }
        }
        public string UniqueId
        {
            get => _uniqueId;
            set
            {
                if (_uniqueId != value)
                {
                    _uniqueId = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The setters run here before anything can subscribe, so the null check in
        /// OnPropertyChanged keeps these assignments from raising events.
        /// </summary>
        public ClientViewModel()
        {
            Name = "Не авторизован";
            Email = string.Empty;
            LastName = string.Empty;
            InAppBalance = "-";
            ReservedInAppBalance = "-";
            _labelAlignment = TextAlignment.Center;
            UniqueId = "-";
        }

        /// <summary>
        /// Uses the same values as the constructor, so a reset screen matches a new one. Unlike the
        /// constructor, it sets alignment through the property, so bound labels are told.
        /// </summary>
        public void RestoreDefaults()
        {
            LastName = string.Empty;
            Name = "Не авторизован";
            Email = string.Empty;
            InAppBalance = "-";
            ReservedInAppBalance = "-";
            TextAlignment = TextAlignment.Center;
            UniqueId = "-";
        }

        public TextAlignment TextAlignment
        {
            get => _labelAlignment;
            set
            {
                if (_labelAlignment != value)
                {
                    _labelAlignment = value;
                    OnPropertyChanged();
                }
            }
        }
        public string Email
        {
            get
            {
                // A stored null, empty or whitespace email reads back as placeholder text. The
                // setter still compares against the raw field, so the placeholder never reaches
                // _email.
                if (!string.IsNullOrWhiteSpace(_email)) return _email;
                return "email не привязан";
            }
            set
            {
                if (_email != value)
                {
                    _email = value;
                    OnPropertyChanged();
                }
            }
        }
        public string Name
        {
            // A space is always inserted. With the defaults the result is the placeholder plus a
            // trailing space, and "Ann" with "Lee" gives "Ann Lee".
            get => _name + " " + _lastName;
            set
            {
                // The comparison uses only the first-name field, not the combined value that the
                // getter returns.
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged();
                }
            }
        }
        public string LastName
        {
            get => _lastName;
            set
            {
                if (_lastName != value)
                {
                    _lastName = value;
                    OnPropertyChanged();
                    // Name shows the last name too.
                    OnPropertyChanged(nameof(Name));
                }
            }
        }
        public string InAppBalance
        {
            get => _inAppBalance;
            set
            {
                if (_inAppBalance != value)
                {
                    _inAppBalance = value;
                    OnPropertyChanged();
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills prop with the name of the calling property. LastName passes
        /// nameof(Name) explicitly to refresh the combined display.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
