/*
 * Holds the icon, title, link, kind and font for one entry on an About page, as plain settable
 * properties.
 */
using System;
using Xamarin.Forms;

namespace AndroidApp
{
    public class AboutPageViewModel
    {
        public string IconSource { get; set; }
        public string Title { get; set; }
        public string RelatedLink { get; set; }
        public AboutType Type { get; set; }
        public object FontFamily { get; set; }
        public enum AboutType
        {
            /// <summary>
            /// Numbering starts at 1, so the kinds run 1 to 5 and a default AboutType of 0 matches
            /// none of them.
            /// </summary>
            PrivacyPolicy = 1,
            Rate,
            Support,
            AppsFromDev,
            WeOnTelegram
        }
    }
}
