/*
 * Read-only row model for one offer. The constructor turns the offer's type and status strings
 * into a caption, a text colour and an icon glyph, and keeps the OfferDto alongside them.
 */
using DataTransferObjectsLib;
using Xamarin.Forms;

namespace AndroidApp
{
    public partial class SimpleOfferViewModel
    {
        public SimpleOfferViewModel(string type, string status, string progress, string datecreated, OfferDto offerDto)
        {
            OfferType = type;
            // For example, status "Отменено" with progress "3/10" gives "Отменено: 3/10"; null
            // parts become empty around the colon.
            StatusAndProgress = $"{status}: {progress}";
            DateCreated = datecreated ?? "";
            IconSource = IconSourceResolver(type);
            OfferDto = offerDto;
            TextColor = TextColorResolver(status);
        }

        /// <summary>
        /// Matches the exact status text: "Выполняется" gives #D2A04F and "Отменено" gives #CF6679.
        /// Any other status, or null, gives the green #3cb52b.
        /// </summary>
        private Color TextColorResolver(string status)
        {
            return status switch
            {
                "Выполняется" => Color.FromHex("#D2A04F"),
                "Отменено" => Color.FromHex("#CF6679"),
                _ => Color.FromHex("#3cb52b"),
            };
        }

        public string OfferType { get; set; }
        public string DateCreated { get; set; }
        public string StatusAndProgress { get; set; }
        public string? IconSource { get; set; }
        public OfferDto OfferDto { get; set; }
        public Color TextColor { get; set; }
        /// <summary>
        /// Maps an exact type name to a one-character icon glyph. Names not listed, and null, give
        /// null, so IconSource can be empty.
        /// </summary>
        private string? IconSourceResolver(string offerType)
        {
            return offerType switch
            {
                "Добавить в друзья" => "\uf234",
                "Оставить комментарий" => "\uf075",
                "Вступить в группу" => "\uf0c0",
                "Поставить лайк" => "\uf004",
                "Сделать репост" => "\uf064",
                "Тип задания не указан" => "\uf128",
                _ => null

            };
        }

    }
}
