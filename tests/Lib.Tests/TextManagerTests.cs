/*
 * Checks that TextManager, once its files are added and parsed, looks strings up by dotted
 * namespace and key in the current culture and formats named arguments in that culture.
 */
using System.Globalization;
using System.IO;
using System.Text;
using Lib.Localization;
using Xunit;

namespace Lib.Tests
{
    public class TextManagerTests
    {
        /// <summary>
        /// Wraps the body in a texts root and an App namespace, so a nested Base namespace is
        /// addressed as App.Base.
        /// </summary>
        static Stream Xml(string body) => new MemoryStream(Encoding.UTF8.GetBytes(
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><texts><namespace name=\"App\">" + body + "</namespace></texts>"));

        [Fact]
        public void LookupGivesCurrentCultureThenParentThenEmpty()
        {
            var manager = (TextManager)TextManager.Current;
            manager.AddLocalizationFile("Texts.da.xml", Xml(
                "<namespace name=\"Base\"><string key=\"Yes\">Ja</string><string key=\"Price\">Pris {n:N0}</string></namespace>"));
            manager.AddLocalizationFile("Texts.en-GB.xml", Xml(
                "<namespace name=\"Base\"><string key=\"Yes\">Yes</string></namespace>"));
            manager.ParseLocalizationFiles();

            manager.CurrentCulture = CultureInfo.CreateSpecificCulture("da-DK");
            Assert.Equal("Ja", manager.Get("App.Base", "Yes"));
            Assert.Equal("Pris {n:N0}", manager.Get("App.Base", "Price"));
            // n is 1234, and N0 in da-DK groups thousands with a dot, giving Pris 1.234.
            Assert.Equal("Pris 1.234", manager.Get("App.Base", "Price", new { n = 1234 }));

            manager.CurrentCulture = CultureInfo.CreateSpecificCulture("en-GB");
            Assert.Equal("Yes", manager.Get("App.Base", "Yes"));
            // The en-GB file has no Price, and the lookup gives an empty string rather than the
            // Danish text.
            Assert.Equal("", manager.Get("App.Base", "Price"));
            Assert.Equal("", manager.Get("App.Base", "Missing"));
        }
    }
}
