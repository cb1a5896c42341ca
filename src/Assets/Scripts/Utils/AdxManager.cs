/*
 * Drives the game's ads. A consent step leads to InitAD, which loads an AdMob rewarded video and
 * MoPub banners and interstitials and wires their SDK events to static handlers. Those handlers
 * keep per-ad loaded flags, mute audio while a full-screen ad is up, and request a fresh ad after
 * a close or failure, so one ad of each kind is kept ready. Callers then use ShowBanner,
 * ShowInterstitialAD and ShowRewardVideoAD, which act only once the matching flag or IsLoaded
 * check allows. The reward callback is registered through the KeepReward methods before a rewarded
 * video is shown.
 */
using System;

using UnityEngine;

using GoogleMobileAds.Api;
using DG.Tweening;

public static class AdxManager
{
    #region ADX
    /// <summary>
    /// Built once in InitAD and reused for every rewarded video load, since LoadRewardVideoAD
    /// passes it as is.
    /// </summary>
    static AdRequest request;
    /// <summary>
    /// Stays null until InitAD runs, which is why LoadRewardVideoAD and ShowRewardVideoAD check for
    /// null first.
    /// </summary>
    static RewardBasedVideoAd rewardVideoAD;

    static BannerView TopBannerViewAD;
    static BannerView MiddleBannerViewAD;

    static InterstitialAd InterstitialAD;
    #endregion

    #region AD ID

    public static string AppID = "YOUR_ADMOB_APP_ID";
    public static string[] AllBannerID = {"YOUR_TOP_BANNER_AD_UNIT_ID", "YOUR_MIDDLE_BANNER_AD_UNIT_ID"};
    public static string[] AllInterstitialID = { "YOUR_INTERSTITIAL_AD_UNIT_ID" };
    public static string RewardID = "YOUR_REWARDED_AD_UNIT_ID";

    /// <summary>
    /// Invoked on every OnAdRewarded event. Invoking does not clear it, so the same callback runs
    /// again on later rewards until ResetReward or one of the Set methods replaces it.
    /// </summary>
    public static System.Action RewardAction = null;
    #endregion

    #region CREATE

    public static void CreateAD() 
    {
        // Consent is started with the top banner unit. Here InitAD, which does the rest of the
        // setup, runs when OnADXConsentCompleted fires, so this path loads no ad before that.
        ADXGDPRManager.InitializeWithShowADXConsent(AllBannerID[0]);
        ADXGDPR.OnADXConsentCompleted += InitAD;
    }

    public static void InitAD(string s)
    {
        CustomUtils.Log($"OnADXConsentCompleted :::");

        // Create an empty ad request.
        request = new AdRequest.Builder().Build();

        // Handlers are added with +=, so each further InitAD call subscribes them again and they
        // then fire once more per event.
        rewardVideoAD = RewardBasedVideoAd.Instance;
        rewardVideoAD.OnAdClosed += RewardVideoAD_OnAdClosed;
        rewardVideoAD.OnAdRewarded += RewardVideoAD_OnAdRewarded;
        rewardVideoAD.OnAdFailedToLoad += RewardVideoAD_OnAdFailedToLoad;

        LoadRewardVideoAD();

        MoPubAndroid.LoadBannerPluginsForAdUnits(AllBannerID);
        MoPubManager.OnAdLoadedEvent += MoPubManager_OnAdLoadedEvent;
        MoPubManager.OnAdFailedEvent += MoPubManager_OnAdFailedEvent;

        MoPubAndroid.LoadInterstitialPluginsForAdUnits(AllInterstitialID);
        MoPubManager.OnInterstitialLoadedEvent += MoPubManager_OnInterstitialLoadedEvent;
        MoPubManager.OnInterstitialDismissedEvent += MoPubManager_OnInterstitialDismissedEvent;
        MoPubManager.OnInterstitialFailedEvent += MoPubManager_OnInterstitialFailedEvent;
        // An expired interstitial is handled like a dismissed one: audio is unmuted and a new ad
        // is requested.
        MoPubManager.OnInterstitialExpiredEvent += MoPubManager_OnInterstitialDismissedEvent;

        MoPubManager.OnInterstitialShownEvent += MoPubManager_OnInterstitialShownEvent;

        MobileAds.Initialize(AppID);

        LoadInterstitialAD();
    }

    #endregion

    #region Interstitial

    public static void LoadInterstitialAD()
    {
        // Clearing the flag before the request keeps ShowInterstitialAD a no-op until
        // OnInterstitialLoadedEvent sets it again.
        _isLoadedInterstitial = false;
        MoPubAndroid.RequestInterstitialAd(AllInterstitialID[0], string.Empty, string.Empty);
    }

    public static void ShowInterstitialAD()
    {
        if(_isLoadedInterstitial)
        {
            // Cleared before showing so a second call cannot show the same ad. The next ad becomes
            // showable only after the dismissed handler reloads and the loaded event fires.
            _isLoadedInterstitial = false;
            MoPubAndroid.ShowInterstitialAd(AllInterstitialID[0]);
        }
    }

    static void MoPubManager_OnInterstitialShownEvent(string obj)
    {
        Singleton<AudioManager>.Instance.ADMute();
    }

    static void MoPubManager_OnInterstitialFailedEvent(string arg1, string arg2)
    {
        // A failed load is requested again right away.
        LoadInterstitialAD();
    }

    static void MoPubManager_OnInterstitialDismissedEvent(string obj)
    {
        Singleton<AudioManager>.Instance.ADUnMute();

        LoadInterstitialAD();
    }

    static void MoPubManager_OnInterstitialLoadedEvent(string obj)
    {
        _isLoadedInterstitial = true;
    }

    #endregion

    #region Banner

    static void MoPubManager_OnAdFailedEvent(string arg1, string arg2)
    {
        CustomUtils.Log($"OnAdFailedEvent BannerView : {arg2}");
    }

    static void MoPubManager_OnAdLoadedEvent(string arg1, float arg2)
    {
        // The unit ID passed by the SDK tells which banner loaded; IDs outside AllBannerID fall
        // through both branches and are ignored.
        if (arg1 == AllBannerID[0])
        {
            _isLoadedBanner[0] = true;

            if (!_isFirstLoadedBanner[0])
            {
                _isFirstLoadedBanner[0] = true;
            }

            // Outside the THREEMATCH scene the top banner is hidden as soon as it loads. In
            // THREEMATCH it stays as created and the glow is switched on.
            if(Singleton<GameManager>.Instance.CurrentSceneState != SceneState.THREEMATCH)
            {
                MoPubAndroid.ShowBanner(AllBannerID[0], false);

                TopBannerGlow.Instance._IsActive = false;
            }

            else
            {
                TopBannerGlow.Instance._IsActive = true;
            }
        }

        else if (arg1 == AllBannerID[1])
        {
            _isLoadedBanner[1] = true;

            if (!_isFirstLoadedBanner[1])
            {
                _isFirstLoadedBanner[1] = true;
            }
            // Hidden on load unless an ExitPopup is found while MoreGame is not showing.
            if ((PopupManager.Instance.UsedFind("ExitPopup") == null || MoreGame.IsShowing))
                MoPubAndroid.ShowBanner(AllBannerID[1], false);
        }
    }

    // Banner 광고를 해당위치에 표시
    public enum BannerType : int
    {
        Top,
        Middle,
    }
    
    /// <summary>
    /// Indexed by (int)BannerType, so Top is 0 and Middle is 1, matching the order of AllBannerID.
    /// </summary>
    private static  bool[] _isLoadedBanner = new bool[2];
    private static bool[] _isFirstLoadedBanner = new bool[2];
    private static bool[] _isFirstCreatedBanner = new bool[2];
    private static bool _isLoadedInterstitial = false;


    public static void ShowBanner(BannerType type, bool isEnable)
    {
        // The first call for a banner type only creates it (Top at TopCenter, Middle at
        // BottomCenter), and only when isEnable is true; visibility is then set by the loaded
        // handler. A first call with isEnable false does nothing, since the later branches are
        // skipped.
        if(!_isFirstCreatedBanner[(int)type] && UserData.data.NoADS <= 0)
        {
            if(isEnable)
            {
                switch(type)
                {
                    case BannerType.Top:
                        MoPubAndroid.CreateBanner(AllBannerID[(int)type], MoPubBase.AdPosition.TopCenter);
                        break;
                    case BannerType.Middle:
                        MoPubAndroid.CreateBanner(AllBannerID[(int)type], MoPubBase.AdPosition.BottomCenter);
                        break;
                }

                _isFirstCreatedBanner[(int)type] = true;
            }
        }
        else if (_isLoadedBanner[(int)type] && UserData.data.NoADS <= 0)
        {
            // Once loaded and with NoADS at 0 or below, the banner follows isEnable, and for Top
            // the glow follows it too.
            MoPubAndroid.ShowBanner(AllBannerID[(int)type], isEnable);
            if (type == BannerType.Top)
                TopBannerGlow.Instance._IsActive = isEnable;
        }
        else if (_isLoadedBanner[(int)type] && UserData.data.NoADS >= 1)
        {
            // With NoADS at 1 or more, a loaded banner is hidden whatever isEnable says.
            MoPubAndroid.ShowBanner(AllBannerID[(int)type], false);
            if(type == BannerType.Top)
                TopBannerGlow.Instance._IsActive = false;
        }
        else if(type == BannerType.Top)
        {
            // Any other Top case, such as a created banner not yet loaded, turns the glow off.
            TopBannerGlow.Instance._IsActive = false;
        }
    }

    // 광고제거 구매 후 배너를 내린다
    public static void DestroyBannerView()
    {
        // Every unit in AllBannerID is only hidden, not destroyed.
        for (int i = 0; i < AllBannerID.Length; i++)
        {
            MoPubAndroid.ShowBanner(AllBannerID[i], false);
        }
        TopBannerGlow.Instance._IsActive = false;
    }
    #endregion

    #region Reward

    public static bool Playing = false;

    public static void LoadRewardVideoAD()
    {
        if (rewardVideoAD != null)
            rewardVideoAD.LoadAd(request, RewardID);
    }

    public static void ShowRewardVideoAD()
    {
        // IsLoaded keeps a video from being shown before its load finished; otherwise a notice
        // popup appears and Playing is reset to false.
        if (rewardVideoAD != null && rewardVideoAD.IsLoaded())
        {
            // Playing and the mute stay on until OnAdRewarded or OnAdClosed clears them.
            Playing = true;
            Singleton<AudioManager>.Instance.ADMute();
            rewardVideoAD.Show();
        }
        else
        {
            (PopupManager.Instance.Show("NoticePopup") as NoticePopup).Init(PARSINGDATA.FINDTEXT(51));
            Playing = false;
        }
    }

    static void RewardVideoAD_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
    {
        // Retried at once with the same request and unit ID.
        LoadRewardVideoAD();
    }

    static void RewardVideoAD_OnAdRewarded(object sender, Reward e)
    {
        Singleton<AudioManager>.Instance.ADUnMute();
        Playing = false;
        RewardAction?.Invoke();
        // A new video is requested here and again in OnAdClosed if that event also fires.
        LoadRewardVideoAD();
    }

    static void RewardVideoAD_OnAdClosed(object sender, EventArgs e)
    {
        Playing = false;
        Singleton<AudioManager>.Instance.ADUnMute();

        LoadRewardVideoAD();
    }
    #endregion

    #region KeepReward

    public static void ResetReward()        // 리워드 초기화
    {
        RewardAction = null;
    }

    public static void SetReward(Action events) // 리워드 초기화 후 리워드를 등록
    {
        ResetReward();
        RewardAction = events;
    }

    public static void SetCloseReward(Action events) // 리워드 등록
    {
        // Same effect as SetReward, since plain assignment already drops the previous callback.
        RewardAction = events;
    }

    public static void AddReward(Action events) // 기존의 리워드를 놔둔 채로 추가적인 리워드 등록
    {
        // Delegate combination keeps the earlier callbacks, and all of them run, in the order
        // added, on the next reward.
        RewardAction += events;
    }
    #endregion
}
