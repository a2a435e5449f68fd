/*
 * Plain data holder for one client view item: text fields for path, labels, type, colour,
 * alignment and contact details, plus two decimal balances. Nothing validates or links the values,
 * and no change notification is raised.
 */
using Newtonsoft.Json.Linq;
using DataTransferObjectsLib;

namespace AndroidApp
{
    public class ClientViewClass
    {
        public string Path { get; set; }
        public string Text { get; set; }
        public string HelpText { get; set; }
        public string ItemType { get; set; }
        public string Name { get; set; }
        public string ColorType { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string TextAlignment { get; set; }

        private decimal inAppBalance;

        /// <summary>
        /// The explicit backing field adds no logic; any decimal, including a negative one, is
        /// stored as given.
        /// </summary>
        public decimal InAppBalance
        {
            get { return inAppBalance; }
            set { inAppBalance = value; }
        }

        private decimal reservedInAppBalance;

        public decimal ReservedInAppBalance
        {
            get { return reservedInAppBalance; }
            set { reservedInAppBalance = value; }
        }
    }
}
