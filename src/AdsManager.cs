/*
 * Controls Heyzap banner, interstitial, regular video and rewarded video ads. m_AdsRemoved marks a
 * permanent removal stored under "IAP:NoAds", while m_AdsActive is the live switch checked before
 * showing an ad. A completed rewarded video turns ads off until m_VideoUnlockDurationInMinutes
 * pass, which Update checks each frame against a stored unlock time. Interstitials and regular
 * videos share one throttle timestamp kept in PlayerPrefs. Each path reports back to a PlayMaker
 * FSM with "AdFinished", "AdFailed" or "AdSkipped", so the menu flow continues whether an ad
 * appears or not.
 */
using System;
using System.Collections;
using DG.Tweening;
using Heyzap;
using UnityEngine;

public class AdsManager : MonoBehaviour
{
    /// <summary>
    /// Both dates are saved to PlayerPrefs as text and read back at Awake, so they survive
    /// restarts.
    /// </summary>
    [NonSerialized] public DateTime m_LastInterstitialDate;
    [NonSerialized] public DateTime m_LastTemporaryUnlockDate;

    [NonSerialized] public IAPManager m_IAPManager;

    /// <summary>
    /// The gate checked before any banner, interstitial or regular video is shown.
    /// </summary>
    public bool m_AdsActive = true;

    public int m_InterstitialIntervalMinutes = 3; // how many minutes between interstitial ads
    public int m_VideoUnlockDurationInMinutes = 30; // how many minutes between a rewarded video viewing and the re-appearance of the ads
    
    private bool m_IsShowingInterstitial;

    /// <summary>
    /// Permanent removal, set by the stored purchase flag or by online AI mode.
    /// </summary>
    private bool m_AdsRemoved;
    /// <summary>
    /// True only after a completed rewarded video; Update uses it to know when ads should come
    /// back.
    /// </summary>
    private bool m_HasTemporaryAdRemoval;

    /// <summary>
    /// Ensures the SDK start and ad setup in RestoreAdsPermanently run only once.
    /// </summary>
    private bool m_PreloadedAds;


    #region  InitializationManagement

    private void Awake()
    {
        m_IAPManager = new IAPManager();

        // retrieve from permanent memory
        string retrieved = PlayerPrefs.GetString("ADS:LastInterstitialDate", DateTime.Now.ToString());
        // With no saved date, "now" is used, so a first launch shows no interstitial for the first
        // interval (3 minutes by default).
        m_LastInterstitialDate = DateTime.Parse(retrieved);


        // retrieve from permanent memory
        retrieved = PlayerPrefs.GetString("ADS:LastTempUnlock", DateTime.MinValue.ToString());
        // MinValue as default makes the elapsed span huge, so a missing record never counts as an
        // active unlock.
        m_LastTemporaryUnlockDate = DateTime.Parse(retrieved);


        StartCoroutine(InitializationCoroutine());
    }


    private IEnumerator InitializationCoroutine()
    {
        bool iapManagerInitialized = false;
        bool iapTimeoutReached = false;
        float startTime = Time.time;

        yield return Yielders.Seconds(1f);

        // Polls once per second. Example: the checks fall at about 2, 3, 4, 5 and 6 s, and the 6 s
        // check exceeds 5 s and stops the loop.
        while (!iapManagerInitialized && !iapTimeoutReached)
        {
            yield return Yielders.Seconds(1f);
            iapManagerInitialized = m_IAPManager.IsInitialized();
            iapTimeoutReached = Time.time - startTime > 5f;
        }

        // When IAP is ready the coroutine ends here; the FSM is only told to start when
        // m_AdsRemoved is already true.
        if (iapManagerInitialized)
        {
            if (m_AdsRemoved)
            {
                GameLinker.Instance.m_CanvasFSM.Fsm.Event("AdsLoadedOrDisabled"); // we can start the intro
            }

            yield break;
        }

        // Fallback when IAP is not ready in time: a stored 1 means ads were bought off, and any
        // other value keeps ads.
        int unlockedAds = PlayerPrefs.GetInt("IAP:NoAds", 0);
        m_AdsRemoved = (unlockedAds == 1);

        if (m_AdsRemoved)
        {
            RemoveAdsPermanently();
        }
        else
        {
            RestoreAdsPermanently();
        }
    }

    #endregion

    #region Ads Removal Management


    public void RemoveAdsPermanently()
    {
        m_AdsRemoved = true;
        m_AdsActive = false;

        // Hides the main-menu ads button and persists the flag so later launches take the same
        // path.
        GameLinker.Instance.m_MainMenu.m_AdsButton.SetActive(false);
        PlayerPrefs.SetInt("IAP:NoAds", 1);

        HideBanner();
    }


    public void RestoreAdsPermanently()
    {
        // Online AI mode turns ads off without writing the stored flag, and returns before the SDK
        // is started.
        if (GameManager.Instance.m_OnlineAIMode)
        {
            // no ad shown when playing in online AI mode
            m_AdsRemoved = true;
            m_AdsActive = false;
            return;
        }
        
        m_AdsRemoved = false;
        PlayerPrefs.SetInt("IAP:NoAds", 0);

        DateTime now = DateTime.Now;
        TimeSpan span = now.Subtract(m_LastTemporaryUnlockDate);
        
        // Example: an unlock 10 minutes ago with a 30-minute duration gives 10 > 30 false, so ads
        // stay off.
        m_AdsActive = (span.TotalMinutes > m_VideoUnlockDurationInMinutes);
        
        if (!m_PreloadedAds)
        {

            HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", HeyzapAds.FLAG_NO_OPTIONS);

            SetupRewardedVideo();

            RequestBanner();

            SetupInterstitial();

            SetupRegularVideo();

            m_PreloadedAds = true;
        }

    }

    #endregion

    void Update()
    {
        // Check wether the timing elapsed and we can display video ads again
        if (m_HasTemporaryAdRemoval && !m_AdsRemoved)
        {
            // The banner is requested again because HideBanner destroyed it when the unlock began.
            if (DateTime.Now.Subtract(m_LastTemporaryUnlockDate).TotalMinutes > m_VideoUnlockDurationInMinutes)
            {
                m_AdsActive = true;
                m_HasTemporaryAdRemoval = false;
                RequestBanner();
            }
        }
    }


    #region Banner
    private void RequestBanner()
    {
        // No banner while ads are inactive, whether temporarily or permanently.
        if (!m_AdsActive) return;
        
        HZBannerShowOptions options =
            new HZBannerShowOptions {Position = HZBannerShowOptions.POSITION_BOTTOM}; // sharing with my UI pivot setting
        HZBannerAd.ShowWithOptions(options);
    }


    private void HideBanner()
    {
        HZBannerAd.Destroy();
    }

    #endregion

    #region Interstitial


    private void SetupInterstitial()
    {
        HZInterstitialAd.SetDisplayListener(InterstitialListener);
    }


    public void ShowInterstitial()
    {
        // Each exit sends an FSM event, so the caller never waits on an ad that will not come.
        if (!m_AdsActive)
        {
            // no ad, proceed to next step
            GameLinker.Instance.m_CanvasFSM.Fsm.Event("AdFinished");
            return;
        }

        // throttle interstitial ads
        DateTime now = DateTime.Now;
        TimeSpan span = now.Subtract(m_LastInterstitialDate);
        // Example: with a 3-minute interval and the last ad 2 minutes ago, 2 < 3, so the ad is
        // skipped and "AdFinished" is sent.
        if (span.TotalMinutes < m_InterstitialIntervalMinutes)
        {
            // no ad, proceed to next step
            GameLinker.Instance.m_CanvasFSM.Fsm.Event("AdFinished");
            return;
        }


        if (HZInterstitialAd.IsAvailable())
        {
            // The throttle time only moves when an ad is actually shown.
            m_LastInterstitialDate = now;
            PlayerPrefs.SetString("ADS:LastInterstitialDate", m_LastInterstitialDate.ToString());

            m_IsShowingInterstitial = true;
            HZInterstitialAd.Show();

            Debug.Log("Interstitial loaded! Showing now.");

            // Off mobile, "AdFinished" is sent right away instead of waiting for the listener's
            // "hide" state.
            if (!Application.isMobilePlatform)
            {
                GameLinker.Instance.m_CanvasFSM.Fsm.Event("AdFinished");
            }
        }
        else
        {
            Debug.Log("Interstitial not loaded!");

            GameLinker.Instance.m_CanvasFSM.Fsm.Event("AdFailed");
        }
    }


    /// <summary>
    /// Regular videos register this same listener, so one "hide" handler ends both ad kinds. Other
    /// states are ignored.
    /// </summary>
    void InterstitialListener(string adState, string adTag)
    {
        // This is where you can check for interstitial events such 
        // as 'show', 'hide', etc and do the appropriate action.
        if (adState.Equals("hide"))
        {
            // This event means the user has finished with the interstitial 
            // ad and we can now proceed to our app or game.
            GameLinker.Instance.m_CanvasFSM.Fsm.Event("AdFinished");
            m_IsShowingInterstitial = false;
        }
    }

    #endregion


    #region Regular Video

    private void SetupRegularVideo()
    {
        // Nothing is fetched when ads were permanently removed.
        if (m_AdsRemoved) return;

        HZVideoAd.Fetch();
        HZVideoAd.SetDisplayListener(InterstitialListener);
    }


    public void ShowRegularVideo()
    {
        if (!m_AdsActive)
        {
            // no ad, proceed to next step
            GameLinker.Instance.m_CanvasFSM.Fsm.Event("AdFinished");
            return;
        }

        // throttle regular video ads
        DateTime now = DateTime.Now;
        // This uses the same timestamp as interstitials, so a video and an interstitial throttle
        // each other.
        TimeSpan span = now.Subtract(m_LastInterstitialDate);
        if (span.TotalMinutes < m_InterstitialIntervalMinutes)
        {
            GameLinker.Instance.m_CanvasFSM.Fsm.Event("AdFinished");
            return;
        }


        if (HZVideoAd.IsAvailable())
        {
            m_LastInterstitialDate = now;
            PlayerPrefs.SetString("ADS:LastInterstitialDate", m_LastInterstitialDate.ToString());

            m_IsShowingInterstitial = true;
            HZVideoAd.Show();

            Debug.Log("Interstitial (video) loaded! Showing now.");

            if (!Application.isMobilePlatform)
            {
                GameLinker.Instance.m_CanvasFSM.Fsm.Event("AdFinished");
            }
        }
        else
        {
            Debug.Log("Interstitial (video) not loaded!");

            GameLinker.Instance.m_CanvasFSM.Fsm.Event("AdFailed");
        }
    }

    #endregion


    #region Rewarded Video


    private void SetupRewardedVideo()
    {
        if (m_AdsRemoved) return;
        HZIncentivizedAd.Fetch();
        HZIncentivizedAd.SetDisplayListener(RewardedVideoListener);
    }


    public bool IsRewardedVideoAvailable()
    {
        return HZIncentivizedAd.IsAvailable();
    }


    public void ShowRewardedVideo()
    {
        // m_AdsActive is not checked here, so a rewarded video can be shown while ads are off.
        if (IsRewardedVideoAvailable())
        {
            
            HZIncentivizedAd.Show();
        }
        else
        {
            Debug.Log("No video ad available...");
            HandleShowRewardedVideoResult(false, true);
        }
    }

    void RewardedVideoListener(string adState, string adTag)
    {
        // Any state other than these three changes nothing.
        if (adState.Equals("failed"))
        {
            HandleShowRewardedVideoResult(false, true);
        }
        else if (adState.Equals("incentivized_result_complete"))
        {
            HandleShowRewardedVideoResult(true);
        }
        else if (adState.Equals("incentivized_result_incomplete"))
        {
            HandleShowRewardedVideoResult(false, false, true);
        }
    }


    /// <summary>
    /// The first true flag decides the outcome; with all three false, nothing happens.
    /// </summary>
    private void HandleShowRewardedVideoResult(bool finished, bool failed = false, bool skipped = false)
    {
        if (finished)
        {
            // ads removed temporarily
            m_LastTemporaryUnlockDate = DateTime.Now;
            PlayerPrefs.SetString("ADS:LastTempUnlock", m_LastTemporaryUnlockDate.ToString());

            // Ads go off here, and Update turns them back on once the unlock duration has passed.
            m_AdsActive = false;
            m_HasTemporaryAdRemoval = true;

            HideBanner();
            
            GameManager.Instance.SendAnalyticsEvent(AnalyticsCustomEvents.ADS_VideoUnlockSuccess);
            
            GameLinker.Instance.m_CanvasFSM.Fsm.Event("AdFinished");
            
            GameLinker.Instance.m_PopupUI.SetMessage(Localization.Localize("All ads have been removed for the next 30 minutes!"), Localization.Localize("Ok"));
            
        }
        else if (failed)
        {
            GameManager.Instance.SendAnalyticsEvent(AnalyticsCustomEvents.ADS_VideoUnlockSystemFailure);
            
            GameLinker.Instance.m_CanvasFSM.Fsm.Event("AdFailed");
            
            GameLinker.Instance.m_PopupUI.SetMessage(Localization.Localize("Looks like the video ad service has nothing to show for now - feel free to try again later."), Localization.Localize("Ok"));
        }
        else if (skipped)
        {
            GameManager.Instance.SendAnalyticsEvent(AnalyticsCustomEvents.ADS_VideoUnlockSkipFailure);
            
            GameLinker.Instance.m_CanvasFSM.Fsm.Event("AdSkipped");
            
            GameLinker.Instance.m_PopupUI.SetMessage(Localization.Localize("The video was skipped before the end: the ads will not be removed."), Localization.Localize("Ok"));
        }
    }
    #endregion

}
