// Plain stand-in for the ad service (namespace GoogleMobileAds.Api; no ad network is reached):
// it serves a blank interstitial. Loading succeeds; showing it raises opening, then closed.
using System;

namespace GoogleMobileAds.Api
{
    public class InterstitialAd
    {
        public event Action Opening;
        public event Action Closed;

        /// <summary>Loads a blank interstitial for the ad unit and hands it to the callback.</summary>
        public static void Load(string adUnitId, Action<InterstitialAd, string> loaded)
        {
            loaded(new InterstitialAd(), null);
        }

        public void Show()
        {
            Opening?.Invoke();
            Closed?.Invoke();
        }

        public void Destroy()
        {
            Opening = null;
            Closed = null;
        }
    }
}
