/*
 * Checks launch and navigation on the test phone: the first launch stores the device culture, the
 * front page pager switches cards and dots, and drawer rows open screens with the open one marked.
 */
using System.IO;
using MentalAid.Activities;
using Xunit;

namespace MentalAid.Tests
{
    public class StartAndNavigationTests : AppTestBase
    {
        [Fact]
        public void FirstStartTakesTheDeviceLanguageAndLaterStartsKeepIt()
        {
            Launch("da-DK");

            Assert.Equal(typeof(MainActivity), Top);
            Assert.Contains("# ≡ Forside\nVelkommen\nHer er to øvelser, du kan lave.\nSlip\n", Screen);
            Assert.Contains("Stryg til siden", Screen);

            // A later launch with en-US keeps da-DK, which is stored as app_culture in
            // shared_prefs/app.xml under DataFolder.
            Launch("en-US");

            Assert.Contains("# ≡ Forside", Screen);
            Assert.Contains("<string name=\"app_culture\">da-DK</string>", File.ReadAllText(Path.Combine(DataFolder, "shared_prefs", "app.xml")));
        }

        [Fact]
        public void SplashIsLeftOutOfTheBackStack()
        {
            Launch();

            Assert.Single(Phone.Activities);
            // One activity after launch and an empty stack after one Back means nothing sits below
            // the front page.
            Phone.Back();

            Assert.Empty(Phone.Activities);
        }

        [Fact]
        public void SwipingThePagerShowsTheOtherCardAndMovesTheDots()
        {
            Launch();
            Assert.Contains("Let go\nAn exercise in letting go.\nDuration: 10 min\nPrice: Free\n<pager_dot_on>\n<pager_dot_off>", Screen);

            // Swipe(true) moves to the second card and Swipe(false) back; the on dot follows the
            // shown card.
            Phone.Swipe(true);
            Assert.Contains("Notice\nAn exercise in noticing how you feel.\nDuration: 15 min\nPrice: Free\n<pager_dot_off>\n<pager_dot_on>", Screen);

            Phone.Swipe(false);
            Assert.Contains("Let go\nAn exercise in letting go.\nDuration: 10 min\nPrice: Free\n<pager_dot_on>\n<pager_dot_off>", Screen);
        }

        [Fact]
        public void DrawerListsItsRowsWithoutCodeAndOpensTheTappedScreenWithItsRowChecked()
        {
            Launch();
            Phone.TapNavigation();

            // The current screen's row is the one marked with an asterisk.
            Assert.EndsWith("* Front page\nGetting started\nVideo\nAbout\nBasic assumptions\nEducation\nContact\nLanguage", Screen);

            Phone.Tap("Education");

            Assert.Equal(typeof(EducationActivity), Top);
            Assert.StartsWith("# ≡ Education\n", Screen);
            // The drawer closes after the tap, so its rows are gone from the screen text.
            Assert.DoesNotContain("Getting started", Screen);
            Phone.TapNavigation();
            Assert.Contains("\n* Education\n", Screen);

            // The front page row brings the front page back to the top instead of stacking a new one.
            Phone.Tap("Front page");
            Assert.Equal(typeof(MainActivity), Top);
            // The stack is the front page and the education screen, not three activities.
            Assert.Equal(2, Phone.Activities.Count);
        }
    }
}
