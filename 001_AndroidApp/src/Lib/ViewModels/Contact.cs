/*
 * Holds the contact screen texts from namespace App.Contact, resolved once from
 * TextManager.Current when an instance is constructed; later culture changes do not affect an
 * existing instance.
 */
using Lib.Localization;

namespace Lib.ViewModels
{
    public class Contact: Base
    {
        public readonly string Title = TextManager.Current.Get("App.Contact", "Title");

        public readonly string Top = TextManager.Current.Get("App.Contact", "Top");

        public readonly string Paragraph = TextManager.Current.Get("App.Contact", "Paragraph");

        public readonly string ContactWeb = TextManager.Current.Get("App.Contact", "ContactWeb");

        public readonly string ContactMailOne = TextManager.Current.Get("App.Contact", "ContactMailOne");

        public readonly string ContactMailTwo = TextManager.Current.Get("App.Contact", "ContactMailTwo");

        public readonly string ContactPhone = TextManager.Current.Get("App.Contact", "ContactPhone");

        public readonly string Link = TextManager.Current.Get("App.Contact", "Link");

        /// <summary>
        /// Looked up like the label, so each culture's XML can supply its own link target.
        /// </summary>
        public readonly string RealLink = TextManager.Current.Get("App.Contact", "RealLink");

        public readonly string Email = TextManager.Current.Get("App.Contact", "Email");

        /// <summary>
        /// A literal rather than a lookup, so it is the same in every culture; Email above is only
        /// the localized label.
        /// </summary>
        public readonly string ActualEmail = "info@contact.example";

        public readonly string Phone = TextManager.Current.Get("App.Contact", "Phone");

        /// <summary>
        /// Also a literal, unlike the localized Phone label.
        /// </summary>
        public readonly string RealPhone = "+4500000000";
    }
}
