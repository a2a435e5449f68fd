// Stand-in for MarcTron's Plugin.MtAdmob: the ad network's rewarded video (its server-side reward callback goes to ADMOB_SSV_URL) and the banner view.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using MarcTron.Plugin.CustomEventArgs;
using Xamarin.Forms;

namespace MarcTron.Plugin.CustomEventArgs
{
    public class MTEventArgs : EventArgs
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}

namespace MarcTron.Plugin.Controls
{
    /// <summary>A banner slot; no ad can be fetched on this machine, so it stays empty.</summary>
    public class MTAdView : View
    {
        public string AdsId { get; set; }
        public bool PersonalizedAds { get; set; }

        public event EventHandler AdsLoaded;
        public event EventHandler<MTEventArgs> AdsFailedToLoad;
        public event EventHandler AdsImpression;
        public event EventHandler AdsClicked;
        public event EventHandler AdsOpened;
    }
}

namespace MarcTron.Plugin
{
    public class MTRewardedAdOptions
    {
        public string UserId { get; set; }
    }

    public static class CrossMTAdmob
    {
        public static RewardedAds Current { get; } = new RewardedAds();
    }

    public class RewardedAds
    {
        static readonly HttpClient Http = new HttpClient();
        string _adUnit;
        MTRewardedAdOptions _options;

        public event EventHandler OnRewardedVideoAdLoaded;
        public event EventHandler<MTEventArgs> OnRewardedVideoAdFailedToLoad;
        public event EventHandler OnRewardedVideoAdCompleted;
        public event EventHandler OnRewardedVideoAdClosed;
        public event EventHandler OnRewardedVideoAdLeftApplication;

        public bool IsRewardedVideoLoaded() => _adUnit != null;

        public void LoadRewardedVideo(string adUnit, MTRewardedAdOptions options = null)
        {
            _adUnit = adUnit;
            _options = options;
            OnRewardedVideoAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Plays the loaded video to its end. The ad network then tells the app's server of the reward
        /// (GET ADMOB_SSV_URL?ad_unit=&amp;reward_amount=&amp;reward_item=&amp;timestamp=&amp;transaction_id=&amp;user_id=)
        /// before the app hears that the video completed.
        /// </summary>
        public async void ShowRewardedVideo()
        {
            if (!IsRewardedVideoLoaded()) return;
            var adUnit = _adUnit;
            var userId = _options?.UserId ?? "";
            _adUnit = null;
            _options = null;
            var callback = Environment.GetEnvironmentVariable("ADMOB_SSV_URL");
            if (!string.IsNullOrEmpty(callback))
            {
                try
                {
                    await Http.GetAsync($"{callback}?ad_unit={Uri.EscapeDataString(adUnit)}&reward_amount=10&reward_item=coins" +
                        $"&timestamp={DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}&transaction_id={Guid.NewGuid():N}&user_id={Uri.EscapeDataString(userId)}");
                }
                catch (HttpRequestException)
                {
                }
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                OnRewardedVideoAdCompleted?.Invoke(this, EventArgs.Empty);
                OnRewardedVideoAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
