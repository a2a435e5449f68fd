namespace Helpers
{
    /// <summary>
    /// One of the user's orders, as the texts of its row in "my orders".
    /// </summary>
    public class OfferViewModel
    {
        public string OfferType { get; set; }
        public string Status { get; set; }
        public string Progress { get; set; }
        public string DateCreated { get; set; }
        public object OfferDtoAsObject { get; set; }
    }
}
