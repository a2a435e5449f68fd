using System;
using System.IO;
using Android.Emulator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MentalAid.Tests
{
    /// <summary>Starts the exercise app on the stand-in phone, with its own data folder and a manual clock.</summary>
    public abstract class AppTestBase : IDisposable
    {
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "mentalaid-tests", Guid.NewGuid().ToString("N"));
        protected Phone Phone;

        protected Phone Launch(string locale = "en-GB")
        {
            Phone?.Dispose();
            return Phone = Phone.Launch(typeof(MentalAid.Application).Assembly,
                new PhoneSettings { DataFolder = DataFolder, Locale = locale, ManualClock = true });
        }

        protected string Screen => Phone.Screen;

        protected Type Top => Phone.TopActivity?.GetType();

        /// <summary>Opens the drawer with the toolbar button and taps a row.</summary>
        protected void OpenFromDrawer(string row)
        {
            Phone.TapNavigation();
            Phone.Tap(row);
        }

        public void Dispose()
        {
            Phone?.Dispose();
            if (Directory.Exists(DataFolder)) Directory.Delete(DataFolder, true);
        }
    }
}
