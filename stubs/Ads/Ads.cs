// Stand-in for the ad SDKs (Google Mobile Ads, MoPub, ADX GDPR consent) and the publisher's MoreGame
// overlay: consent completes at once; rewarded videos, interstitials and banners load when asked and report
// on the next frame, as from a device; what was shown is recorded.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class Reward : EventArgs
    {
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    public class BannerView
    {
    }

    public class InterstitialAd
    {
    }

    public static class MobileAds
    {
        /// <summary>
        /// Does nothing in this stub, while the Google Mobile Ads SDK initializes itself here.
        /// </summary>
        public static void Initialize(string appId)
        {
        }
    }

    public class RewardBasedVideoAd
    {
        static RewardBasedVideoAd instance;
        bool loaded;

        public static RewardBasedVideoAd Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RewardBasedVideoAd();
                    PlayerLoop.Resetting += () => instance = null;
                }
                return instance;
            }
        }

        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        /// <summary>
        /// The request and ad unit id are ignored and the load always succeeds on the next frame;
        /// the real SDK fetches an ad and can report failure through OnAdFailedToLoad.
        /// </summary>
        public void LoadAd(AdRequest request, string adUnitId)
        {
            PlayerLoop.NextFrame(() => loaded = true);
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (!loaded)
            {
                OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs());
                return;
            }
            loaded = false;
            Console.WriteLine("[Ads] rewarded video shown");
            // The reward is always paid and then the ad closes, one frame later; the real SDK
            // rewards only when the user has watched the video.
            PlayerLoop.NextFrame(() =>
            {
                OnAdRewarded?.Invoke(this, new Reward());
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}

public class MoPubBase
{
    public enum AdPosition { TopCenter, BottomCenter }
}

public static class MoPubManager
{
    static MoPubManager()
    {
        PlayerLoop.Resetting += () =>
        {
            OnAdLoadedEvent = null; OnAdFailedEvent = null; OnInterstitialLoadedEvent = null; OnInterstitialFailedEvent = null;
            OnInterstitialDismissedEvent = null; OnInterstitialExpiredEvent = null; OnInterstitialShownEvent = null;
        };
    }

    public static event Action<string, float> OnAdLoadedEvent;
    public static event Action<string, string> OnAdFailedEvent;
    public static event Action<string> OnInterstitialLoadedEvent;
    public static event Action<string, string> OnInterstitialFailedEvent;
    public static event Action<string> OnInterstitialDismissedEvent;
    public static event Action<string> OnInterstitialExpiredEvent;
    public static event Action<string> OnInterstitialShownEvent;

    /// <summary>
    /// The banner height is fixed at 50 here, whereas MoPub reports the height of the loaded
    /// banner.
    /// </summary>
    internal static void AdLoaded(string id) { OnAdLoadedEvent?.Invoke(id, 50f); }
    internal static void InterstitialLoaded(string id) { OnInterstitialLoadedEvent?.Invoke(id); }
    internal static void InterstitialShown(string id) { OnInterstitialShownEvent?.Invoke(id); }
    internal static void InterstitialDismissed(string id) { OnInterstitialDismissedEvent?.Invoke(id); }
}

public class MoPubAndroid : MoPubBase
{
    static readonly HashSet<string> loadedInterstitials = new HashSet<string>();

    /// <summary>Banners on screen now, by ad unit.</summary>
    public static readonly HashSet<string> BannersShown = new HashSet<string>();

    /// <summary>How many interstitials were shown.</summary>
    public static int InterstitialsShown;

    static MoPubAndroid()
    {
        PlayerLoop.Resetting += () =>
        {
            loadedInterstitials.Clear();
            BannersShown.Clear();
            InterstitialsShown = 0;
        };
    }

    public static void LoadBannerPluginsForAdUnits(string[] adUnitIds)
    {
    }

    public static void LoadInterstitialPluginsForAdUnits(string[] adUnitIds)
    {
    }

    public static void CreateBanner(string adUnitId, AdPosition position)
    {
        BannersShown.Add(adUnitId);
        PlayerLoop.NextFrame(() => MoPubManager.AdLoaded(adUnitId));
    }

    public static void ShowBanner(string adUnitId, bool shouldShow)
    {
        if (shouldShow)
            BannersShown.Add(adUnitId);
        else
            BannersShown.Remove(adUnitId);
    }

    /// <summary>
    /// Keywords are ignored and every request succeeds on the next frame; the real SDK can fail a
    /// request and raise OnInterstitialFailedEvent instead.
    /// </summary>
    public static void RequestInterstitialAd(string adUnitId, string keywords, string userDataKeywords)
    {
        PlayerLoop.NextFrame(() =>
        {
            loadedInterstitials.Add(adUnitId);
            MoPubManager.InterstitialLoaded(adUnitId);
        });
    }

    public static void ShowInterstitialAd(string adUnitId)
    {
        if (!loadedInterstitials.Remove(adUnitId))
            return;
        InterstitialsShown++;
        Console.WriteLine("[Ads] interstitial shown");
        PlayerLoop.NextFrame(() =>
        {
            MoPubManager.InterstitialShown(adUnitId);
            PlayerLoop.NextFrame(() => MoPubManager.InterstitialDismissed(adUnitId));
        });
    }
}

public static class ADXGDPR
{
    public static event Action<string> OnADXConsentCompleted;

    static ADXGDPR()
    {
        PlayerLoop.Resetting += () => OnADXConsentCompleted = null;
    }

    internal static void Complete(string adUnitId)
    {
        OnADXConsentCompleted?.Invoke(adUnitId);
    }
}

public static class ADXGDPRManager
{
    public static void InitializeWithShowADXConsent(string adUnitId)
    {
        PlayerLoop.NextFrame(() => ADXGDPR.Complete(adUnitId));
    }
}

public static class MoreGame
{
    static Action onClose;

    public static bool IsShowing { get; private set; }

    static MoreGame()
    {
        PlayerLoop.FrameUpdate += () =>
        {
            if (IsShowing && Input.GetKeyDown(KeyCode.Escape))
                Close();
        };
        PlayerLoop.Resetting += () => { IsShowing = false; onClose = null; };
    }

    public static void Show(bool isPortrait, Action closed)
    {
        IsShowing = true;
        onClose = closed;
        Console.WriteLine("[MoreGame] more-games screen shown");
    }

    /// <summary>The overlay's close button (also the back key).</summary>
    public static void Close()
    {
        IsShowing = false;
        Action a = onClose;
        onClose = null;
        a?.Invoke();
    }
}
