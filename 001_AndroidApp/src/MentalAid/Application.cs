/*
 * At startup, loads every file in the Localization asset folder into the shared text manager and
 * parses them. It then takes the culture saved in the "app" preferences, or on first run picks one
 * from the device language and saves it. That culture is applied to both the text manager and the
 * Android resources.
 */
namespace MentalAid
{
    [global::Android.App.ApplicationAttribute()]
    public class Application : global::Android.App.Application
    {
        #region Constructors

        public Application(System.IntPtr handle, global::Android.Runtime.JniHandleOwnership ownerShip) :
                base(handle, ownerShip)
        {

        }

        #endregion

        #region Public methods

        public override void OnCreate()
        {
            base.OnCreate();

            var textManager = Lib.Localization.TextManager.Current as Lib.Localization.TextManager;
            var assetService = this.Assets;

            var localizedFiles = assetService.List("Localization");

            foreach (var file in localizedFiles)
            {
                // Each file is registered under its bare name, and the opened asset stream is
                // handed over without being closed here.
                textManager.AddLocalizationFile(file, assetService.Open(System.IO.Path.Combine("Localization", file)));
            }

            // Runs after the loop so parsing sees every added file.
            textManager.ParseLocalizationFiles();

            var preferences = this.GetSharedPreferences("app", Android.Content.FileCreationMode.Private);
            var culture = preferences.GetString("app_culture", string.Empty);

            if (string.IsNullOrWhiteSpace(culture))
            {
                // Only Danish devices get da-DK; any other language, such as "fr", falls back to
                // en-GB.
                if (System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower() == "da")
                {
                    culture = "da-DK";
                }
                else
                {
                    culture = "en-GB";
                }

                // The choice is stored so later launches reuse it instead of detecting again.
                var editor = preferences.Edit();
                editor.PutString("app_culture", culture);
                editor.Commit();
            }


            // Set up texts

            textManager.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(culture);

            var configuration = new global::Android.Content.Res.Configuration();
            // Only the two-letter language reaches Android, so "da-DK" becomes "da".
            configuration.Locale = new Java.Util.Locale(textManager.CurrentCulture.TwoLetterISOLanguageName);

            this.Resources.UpdateConfiguration(configuration, this.Resources.DisplayMetrics);
        }

        #endregion
    }
}
