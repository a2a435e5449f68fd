/*
 * Bindable state for a form that builds a new offer. Each setter stores its value and raises
 * PropertyChanged on the calling thread, while the read-only name and colour properties are
 * computed on every read. The colour properties return the app resource HintTextColor while a
 * field is empty or zero and TextColor once it is filled. Application.Current.Resources must
 * therefore hold both keys before any colour is read. Changing OfferType clears the price and the
 * count.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using AndroidApp.Utils;
using Library;

namespace AndroidApp.Utils
{
    public class OfferConstructor : INotifyPropertyChanged
    {
        OfferType _offerType;
        string _offerComment;
        int _offerIntervals;
        Gender _gender;
        int _pricePerExe;
        string _offerLink;
        /// <summary>
        /// Public, so it can be written without going through the OfferCount setter; such a write
        /// raises no notification.
        /// </summary>
        public int _offerCount;
        public OfferType OfferType
        {
            get => _offerType;
            set
            {
                // Assigning the current type returns here, so the price and count are cleared only
                // by a real change.
                if (_offerType == value)
                {
                    return;
                }
                _offerType = value;
                // These go through the setters, so PricePerExe and OfferCount notifications fire
                // along with the two below.
                PricePerExe = 0;
                OfferCount = 0;
                OnPropertyChanged(nameof(OfferTypeName));
                OnPropertyChanged(nameof(OfferTypeColor));
            }
        }
        public string OfferComment
        {
            get => _offerComment;
            set
            {
                _offerComment = value;
                OnPropertyChanged(nameof(OfferComment));
            }
        }
        public Color OfferCommentColor
        {
            get
            {
                // Whitespace-only text counts as empty and keeps the hint colour.
                return string.IsNullOrWhiteSpace(_offerComment) ? (Color)Application.Current.Resources["HintTextColor"]
                    : (Color)Application.Current.Resources["TextColor"];
            }
        }

        public Color OfferIntervalsColor
        {
            get
            {
                // Zero is the unset value; any other number, negative included, uses TextColor.
                return _offerIntervals == 0 ? (Color)Application.Current.Resources["HintTextColor"]
                    : (Color)Application.Current.Resources["TextColor"];
            }
        }

        public int OfferIntervals
        {
            get => _offerIntervals;
            set
            {
                _offerIntervals = value;
                OnPropertyChanged(nameof(OfferIntervals));
            }
        }
        public Gender Gender
        {
            get => _gender;
            set
            {
                _gender = value;
                OnPropertyChanged(nameof(Gender));
                // GenderName is computed from Gender, so it is raised too, letting bindings to it
                // refresh.
                OnPropertyChanged(nameof(GenderName));
            }
        }

        /// <summary>
        /// Any value other than WOMAN or MAN shows the "for everyone" text.
        /// </summary>
        public string GenderName
        {
            get
            {
                return Gender switch
                {
                    Gender.WOMAN => "Мой контент для женщин",
                    Gender.MAN => "Мой контент для мужчин",
                    _ => "Мой контент для всех",
                };
            }
        }

        public Color GenderColor
        {
            get
            {
                    // Always TextColor, whatever Gender holds.
                    return (Color)Application.Current.Resources["TextColor"];
            }
        }
        public int PricePerExe
        {
            get => _pricePerExe;
            set
            {
                _pricePerExe = value;
                OnPropertyChanged(nameof(PricePerExe));
            }
        }


        public string OfferLink
        {
            get => _offerLink;
            set
            {
                _offerLink = value;
                OnPropertyChanged(nameof(OfferLink));
            }
        }
        public int OfferCount
        {
            get => _offerCount;
            set
            {
                _offerCount = value;
                OnPropertyChanged(nameof(OfferCount));
            }
        }

        public Color OfferCountColor
        {
            get
            {
                // Same zero test as OfferIntervalsColor, applied to the offer count.
                return _offerCount == 0 ? (Color)Application.Current.Resources["HintTextColor"]
                    : (Color)Application.Current.Resources["TextColor"];
            }
        }

        public Color OfferLinkColor
        {
            get
            {
                return string.IsNullOrWhiteSpace(OfferLink) ? (Color)Application.Current.Resources["HintTextColor"]
                    : (Color)Application.Current.Resources["TextColor"];
            }
        }

        public string OfferTypeName
        {
            get
            {
                // None shows a prompt to pick a type instead of a type name.
                return OfferType != OfferType.None ? EnumsToNames.GetNameOfOfferType(_offerType) : "Укажите тип заказа";
            }
        }

        public Color OfferTypeColor
        {
            get
            {
                // Same None test as OfferTypeName, giving the hint colour until a type is chosen.
                return _offerType == OfferType.None ? (Color)Application.Current.Resources["HintTextColor"] : (Color)Application.Current.Resources["TextColor"];
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers nothing happens. The setters pass explicit names, which replace the
        /// CallerMemberName default.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
