/*
 * Holds at most one interstitial ad. Loading drops any held ad first, the load callback keeps a
 * successful ad and forwards its opened and closed notices to the matching events, and showing
 * either shows the held ad or raises the show-failure event.
 */
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Loads and shows the interstitial ad between levels and reports what happens to it through its
/// events, so the end screen can wait for the ad before going on.
/// </summary>
public class GoogleAdMobController : MonoBehaviour
{
    public string InterstitialAdUnitId = "interstitial";

    public UnityEvent OnAdLoadedEvent = new UnityEvent();
    public UnityEvent OnAdFailedToLoadEvent = new UnityEvent();
    public UnityEvent OnAdOpeningEvent = new UnityEvent();
    public UnityEvent OnAdFailedToShowEvent = new UnityEvent();
    public UnityEvent OnAdClosedEvent = new UnityEvent();
    public UnityEvent OnAdLeavingApplicationEvent = new UnityEvent();

    InterstitialAd interstitialAd;

    public void RequestAndLoadInterstitialAd()
    {
        // Destroying first means an older ad is gone even when the new load fails.
        DestroyInterstitialAd();
        InterstitialAd.Load(InterstitialAdUnitId, new AdRequest(), (ad, error) =>
        {
            if (ad == null)
            {
                Debug.Log("Interstitial ad failed to load: " + error);
                OnAdFailedToLoadEvent.Invoke();
                return;
            }
            interstitialAd = ad;
            interstitialAd.OnAdFullScreenContentOpened += OnAdOpeningEvent.Invoke;
            interstitialAd.OnAdFullScreenContentClosed += OnAdClosedEvent.Invoke;
            OnAdLoadedEvent.Invoke();
        });
    }

    public void ShowInterstitialAd()
    {
        // Showing before a load has finished, or after one failed, finds no ad and fires only the
        // failure event.
        if (interstitialAd == null)
        {
            OnAdFailedToShowEvent.Invoke();
            return;
        }
        interstitialAd.Show();
    }

    public void DestroyInterstitialAd()
    {
        if (interstitialAd != null)
        {
            interstitialAd.Destroy();
            interstitialAd = null;
        }
    }
}
