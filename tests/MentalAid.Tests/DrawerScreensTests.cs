/*
 * Checks the drawer screens through the test phone: each drawer row opens its activity showing its
 * texts, and links on the screens send the matching Android intents, in the language the app runs
 * in.
 */
using System;
using MentalAid.Activities;
using Xunit;

namespace MentalAid.Tests
{
    public class DrawerScreensTests : AppTestBase
    {
        [Fact]
        public void EachDrawerRowOpensItsScreenWithItsTexts()
        {
            Launch();
            // Texts joined by \r\n are compared after those breaks become Environment.NewLine,
            // while the \n between screen elements stays as it is.
            var rows = new (string Row, Type Screen, string Texts)[]
            {
                ("Getting started", typeof(GettingStartedActivity), "# ≡ Getting started\nHow to get started\nStep one\r\nText for step one.\r\n\r\nStep two"),
                ("Video", typeof(VideoIntroActivity), "# ≡ Video\nWatch a short video about the exercises.\n<btn_play>\nSee the model"),
                ("About", typeof(AboutActivity), "# ≡ About\nAbout MentalAid\nThe app helps you notice how you feel.\nThe app is made to support you"),
                ("Basic assumptions", typeof(BasicAssumptionsActivity), "# ≡ Basic assumptions\nThe exercises build on a few basic assumptions"),
                ("Education", typeof(EducationActivity), "# ≡ Education\nYou can learn more about the exercises on a course.\nRead about the course\nThe course is for everyone."),
                ("Contact", typeof(ContactActivity), "# ≡ Contact\nContact us\nYou are welcome to contact us.\nOur website:\nmentalaid.example\nWrite to us at:\ninfo@contact.example"),
            };

            foreach (var (row, screen, texts) in rows)
            {
                OpenFromDrawer(row);
                Assert.Equal(screen, Top);
                // StartsWith leaves the rest of longer screens unchecked.
                Assert.StartsWith(texts.Replace("\r\n", Environment.NewLine), Screen);
            }

            // An open screen is brought forward again, not stacked twice.
            OpenFromDrawer("About");
            OpenFromDrawer("Contact");
            // Contact was already opened in the loop above, so a second instance would show up
            // here.
            Assert.Single(Phone.Activities, a => a is ContactActivity);
        }

        [Fact]
        public void ContactLinksOpenTheBrowserMailAndDialer()
        {
            Launch();
            OpenFromDrawer("Contact");

            Phone.Tap("mentalaid.example");
            Phone.Tap("info@contact.example");
            Phone.Tap("+45 00 00 00 00");

            // Intents are checked in tap order; the phone number loses its spaces, +45 00 00 00 00
            // becoming tel:+4500000000.
            Assert.Collection(Phone.Intents,
                i => Assert.Equal(("android.intent.action.VIEW", "https://mentalaid.example/"), (i.Action, i.DataString)),
                i => Assert.Equal(("android.intent.action.SENDTO", "mailto:info@contact.example"), (i.Action, i.DataString)),
                i => Assert.Equal(("android.intent.action.DIAL", "tel:+4500000000"), (i.Action, i.DataString)));
            // The app itself stays on the contact screen.
            Assert.Equal(typeof(ContactActivity), Top);
        }

        [Fact]
        public void VideoAndEducationLinksOpenInTheLanguageOfTheApp()
        {
            // In da-DK the drawer rows are Danish, and both links point to Danish content.
            Launch("da-DK");
            OpenFromDrawer("Video");
            // The play control is tapped by resource id, since it shows as an image rather than
            // text.
            Phone.TapId(Resource.Id.VideoPlay);
            OpenFromDrawer("Uddannelse");
            Phone.Tap("Læs om kurset");

            Assert.Collection(Phone.Intents,
                i => Assert.Equal("https://mentalaid.example/video/intro-da-android.mp4", i.DataString),
                i => Assert.Equal("https://mentalaid.example/kursus", i.DataString));
        }
    }
}
