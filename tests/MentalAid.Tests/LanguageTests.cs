/*
 * Checks the language screen: picking the other flag shows Save, saving restarts the screen in the
 * new language, and the choice outlasts a later launch with another device language.
 */
using System.Linq;
using MentalAid.Activities;
using Xunit;

namespace MentalAid.Tests
{
    public class LanguageTests : AppTestBase
    {
        [Fact]
        public void SavingTheOtherLanguageRestartsTheScreenInItAndTheFrontPageFollows()
        {
            Launch("en-GB");
            OpenFromDrawer("Language");
            Assert.Equal("# ≡ Language\nChoose language\n<flag_da>\n<flag_gb_selected>", Screen);

            Phone.TapId(Resource.Id.DanishButton);
            Assert.Equal("# ≡ Language\nChoose language\n<flag_da_selected>\n<flag_gb>\n[Save]", Screen);

            Phone.Tap("[Save]");

            // After saving, the stack holds only the language screen, now in Danish.
            Assert.Equal(new[] { typeof(LanguageActivity) }, Phone.Activities.Select(a => a.GetType()));
            Assert.Equal("# ≡ Sprog\nVælg sprog\n<flag_da_selected>\n<flag_gb>", Screen);
            OpenFromDrawer("Forside");
            Assert.Contains("# ≡ Forside\nVelkommen", Screen);

            // Launching again with en-GB keeps the saved Danish.
            Launch("en-GB");
            Assert.Contains("# ≡ Forside", Screen);
        }

        [Fact]
        public void TappingTheCurrentLanguageAgainHidesSave()
        {
            Launch("da-DK");
            OpenFromDrawer("Sprog");

            Phone.TapId(Resource.Id.EnglishButton);
            Assert.Contains("[Gem]", Screen);
            Phone.TapId(Resource.Id.DanishButton);

            // Save shows only while the picked language differs from the current one.
            Assert.DoesNotContain("[Gem]", Screen);
        }
    }
}
