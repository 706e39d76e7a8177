// Stand-in for the MarcTron admob plug-in: the ad service. No ad is fetched; an interstitial is
// "shown" on the device's console and closed at once, as a user closing it.
using System;

namespace MarcTron.Plugin
{
    public static class CrossMTAdmob
    {
        public static MTAdmobImplementation Current { get; } = new MTAdmobImplementation();
    }

    public class MTAdmobImplementation
    {
        public event EventHandler OnInterstitialLoaded;
        public event EventHandler OnInterstitialClosed;

        public bool UserPersonalizedAds { get; set; }
        public string AdsId { get; set; }

        /// <summary>Set by a test: with the phone offline no interstitial loads.</summary>
        public bool Offline { get; set; }

        public void LoadInterstitial(string adUnitId)
        {
            if (!Offline)
            {
                OnInterstitialLoaded?.Invoke(this, EventArgs.Empty);
            }
        }

        public void ShowInterstitial()
        {
            Console.WriteLine("[interstitial ad shown]");
            OnInterstitialClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace MarcTron.Plugin.CustomEventArgs
{
    public class MTEventArgs : EventArgs
    {
    }
}

namespace MarcTron.Plugin.Controls
{
    /// <summary>The banner: a plain view that shows no ad.</summary>
    public class MTAdView : Xamarin.Forms.View
    {
        public string AdsId { get; set; }
    }
}
