// Plain stand-in for the ad service (namespace GoogleMobileAds.Api; no ad network is reached):
// it serves a blank interstitial. Loading succeeds; showing it raises opening, then closed.
using System;

namespace GoogleMobileAds.Api
{
    public class InterstitialAd
    {
        public event Action OnAdFullScreenContentOpened;
        public event Action OnAdFullScreenContentClosed;

        /// <summary>Loads a blank interstitial for the ad unit and hands it to the callback.</summary>
        public static void Load(string adUnitId, AdRequest request, Action<InterstitialAd, LoadAdError> loaded)
        {
            loaded(new InterstitialAd(), null);
        }

        public void Show()
        {
            OnAdFullScreenContentOpened?.Invoke();
            OnAdFullScreenContentClosed?.Invoke();
        }

        public void Destroy()
        {
            OnAdFullScreenContentOpened = null;
            OnAdFullScreenContentClosed = null;
        }
    }

    public class AdRequest
    {
    }

    /// <summary>Why a load failed; the blank interstitial never fails to load.</summary>
    public class LoadAdError
    {
    }
}
