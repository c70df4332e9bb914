/*
 * Drives in-game advertising through a scene-persistent singleton. On iOS or Android it starts the
 * interstitial network through Bridge, prefetches two placements and requests one AdMob ad whose
 * unit id comes from the AdsManagerData asset. A coroutine polls once a second until that ad loads
 * or fails, then shows it or falls back to the "main-menu" interstitial. The static showingAd flag
 * is set while an ad is on screen and makes ShowPromotion do nothing. Display callbacks pause
 * audio and freeze Time.timeScale around each ad, and the end of each game uses counters kept by
 * AppEventHandler to decide when a "score-menu" interstitial appears.
 */
using GoogleMobileAds.Api;
using AlleTro;
using Parse;
using Reports;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asset type holding the AdMob unit ids for each platform. It can be created from the editor's
/// Create menu and is read through Instance when AdsManager starts.
/// </summary>
[ExecuteInEditMode]
[CreateAssetMenu(fileName = "AdsManagerData", menuName = "Template/AdsManagerData", order = 1)]
public class AdsManagerData : ScriptableObject
{
    /// <summary>
    /// Cache filled on the first Instance access, so every later access returns the same object.
    /// </summary>
    private static AdsManagerData instance = null;

    /// <summary>
    /// Used only when running on iPhone; the Android field below is used on every other mobile
    /// platform, following the ternary in AdsManager.Start.
    /// </summary>
    public string iOS_admobPremiumAdUnit = string.Empty;
    public string android_admobPremiumAdUnit = string.Empty;

    /// <summary>
    /// Blocks outside code from calling new, so instances come only from Resources.Load or
    /// CreateInstance.
    /// </summary>
    private AdsManagerData() { }

    public static AdsManagerData Instance
    {
        get
        {
            if (instance == null)
            {
                // Looks for an asset named exactly "AdsManagerData" inside a Resources folder; the
                // cast yields null if the name matches an asset of another type.
                instance = Resources.Load("AdsManagerData") as AdsManagerData;

                if (instance == null)
                {
                    // Fallback when no asset exists: a fresh in-memory object whose unit ids are
                    // empty strings, so callers never get null.
                    instance = ScriptableObject.CreateInstance<AdsManagerData>();
                }
            }
            return instance;
        }
    }
}

public class AdsManager : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Set by HandleOnAdLoaded, and only while firstAd is still true; the AdMobPremium coroutine
    /// waits on it.
    /// </summary>
    private bool adMobAdLoaded;
    /// <summary>
    /// Set when the AdMob request fails; this releases the coroutine's wait loop into its fallback
    /// branch.
    /// </summary>
    private bool adMobAdFailed;
    /// <summary>
    /// Static so the static ShowPromotion can read it. It is true from the moment an ad is shown
    /// until its close, hide or failure callback clears it.
    /// </summary>
    private static bool showingAd = false;
    private static AdsManager instance;
    /// <summary>
    /// Level threshold. Wins at this level or below count toward the win counter; wins above it
    /// show an interstitial every time.
    /// </summary>
    private const int limitLevel = 10;
    private AdMobAds admobAds;
    /// <summary>
    /// True until the first ad closes, hides or fails. After that, a late AdMob load no longer
    /// marks the ad as ready.
    /// </summary>
    private bool firstAd = true;
    #endregion

    #region LifeCycle
    private void Awake()
    {
        // if the singleton hasn't been initialized yet
        if (instance == null)
        {
            // The first instance survives scene loads and becomes the one all static calls rely
            // on.
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            // Later copies destroy themselves and return before subscribing, so EndGame gets
            // exactly one handler.
            Destroy(gameObject);
            return;
        }
        EventManager.EndGame += endGameHandler;
    }

    // Use this for initialization
    void Start()
    {
        // On the editor or desktop nothing here runs, so admobAds stays null and no ad network is
        // started.
        if (AppEventHandler.IsiOSorAndroid)
        {
            #region Heyzap Ads
            Bridge.startHeyzapAds("YOUR_HEYZAP_PUBLISHER_ID", "FLAG_NO_OPTIONS");

            // Registers both display listeners with Bridge. Interstitial and video events go to
            // one handler, incentivized events to the other.
            Bridge.setDisplayListenerHeyzapAds("InterstitialAdDisplayListener");
            Bridge.setDisplayListenerHeyzapAds("IncentivizedAdDisplayListener");
            Bridge.InterstitialAdDisplayListenerDelegate += InterstitialAdDisplayListener;
            Bridge.IncentivizedAdDisplayListenerDelegate += IncentivizedAdDisplayListener;
            Bridge.VideoAdDisplayListenerDelegate += InterstitialAdDisplayListener;

            // Prefetches the two placements that ShowPromotion is called with in this class.
            Bridge.fetchHZInterstitialAd("main-menu");
            Bridge.fetchHZInterstitialAd("score-menu");
            #endregion

            #region AdMob Ads
            // Uses the iOS unit id on iPhone and the Android one on any other mobile platform.
            admobAds = AdMobAds.Create(Application.platform == RuntimePlatform.IPhonePlayer ? AdsManagerData.Instance.iOS_admobPremiumAdUnit : AdsManagerData.Instance.android_admobPremiumAdUnit);

            // Handlers are attached before the request is sent, so no load or failure event is
            // missed.
            admobAds.OnAdClosed += HandleOnAdClosed;
            admobAds.OnAdFailedToLoad += HandleOnAdFailedLoaded;
            admobAds.OnAdOpening += HandleOnAdOpened;
            admobAds.OnAdLoaded += HandleOnAdLoaded;

            // The coroutine starts before the request. It only reads the flags, which the handlers
            // set later.
            StartCoroutine(AdMobPremium());
            admobAds.requestAdmobAd();
            #endregion
        }
    }

    // This method runs when the static ad is loaded.
    void HandleOnAdLoaded(object sender, EventArgs args)
    {
        if (AppEventHandler.IsiOSorAndroid)
        {
            // A load arriving after the first ad has already been dismissed is ignored, so it
            // cannot trigger a second show.
            if (firstAd)
            {
                adMobAdLoaded = true;
            }
        }
    }

    // This coroutine changes it's state when the static ad is loaded or fails.
    IEnumerator AdMobPremium()
    {
        // Polls once per second and keeps polling until one of the two handlers sets its flag.
        while (!adMobAdFailed && !adMobAdLoaded)
        {
            Debug.Log(">> Waiting one more second");
            yield return new WaitForSeconds(1f);
        }
        // Adds one more second after the result before anything is shown.
        yield return new WaitForSeconds(1f);
        // Show the static ad if it was loaded.
        if (adMobAdLoaded)
        {
            // Set before showing, so interstitial requests made while the AdMob ad is up are
            // ignored.
            showingAd = true;
            showAdMobPremium();
        }
        else
        {
            // Fallback after a failed load. ShowPromotion still skips it if another ad is already
            // showing.
            ShowPromotion("main-menu");
        }
    }

    // This method runs when the static ad fails to load.
    void HandleOnAdFailedLoaded(object sender, AdFailedToLoadEventArgs args)
    {
        // Releases the coroutine into its fallback branch. The ad is then destroyed and every
        // handler removed, so the failed ad raises no more events.
        adMobAdFailed = true;
        admobAds.destroyAdMobAd();
        admobAds.OnAdClosed -= HandleOnAdClosed;
        admobAds.OnAdFailedToLoad -= HandleOnAdFailedLoaded;
        admobAds.OnAdLoaded -= HandleOnAdLoaded;
        admobAds.OnAdOpening -= HandleOnAdOpened;
    }

    // This method runs when the static ad is opened.
    void HandleOnAdOpened(object sender, EventArgs args)
    {
        // Audio is paused only when sound is enabled, matching the conditional unpause in
        // HandleOnAdClosed.
        if (Database.LoadSound())
        {
            EventManager.OnPauseAudioListener();
        }

        // Log Ad show event
        Bridge.logEventGoogleAnalytics("Ads", "Show Static", "main-menu" + (Database.IsFTUE() ? "_ftue" : string.Empty), null);
    }

    // This method runs when the static ad closes.
    void HandleOnAdClosed(object sender, EventArgs args)
    {
        // Clears both flags so interstitials can show again. The ad is then destroyed and
        // unsubscribed, which makes the AdMob ad one-shot per run.
        firstAd = false;
        showingAd = false;
        admobAds.destroyAdMobAd();
        admobAds.OnAdClosed -= HandleOnAdClosed;
        admobAds.OnAdFailedToLoad -= HandleOnAdFailedLoaded;
        admobAds.OnAdLoaded -= HandleOnAdLoaded;
        admobAds.OnAdOpening -= HandleOnAdOpened;
        if (Database.LoadSound())
        {
            EventManager.OnUnpauseAudioListener();
        }
    }

    private void endGameHandler(object sender, GameResultEventArgs e)
    {
        // Worked example with the counter starting at 1 and LostRacesBetweenAds at 2. The first
        // loss finds 1 and increments it to 2. The second loss finds 2, shows the ad and resets to
        // 1, so an ad appears on every second loss.
        if (!e.IsVictory)
        {
            Debug.Log("NOT VICTORY! RACES: " + AppEventHandler.GetLostAddGames());
            if (AppEventHandler.GetLostAddGames() >= AppEventHandler.LostRacesBetweenAds)
            {
                ShowPromotion("score-menu");
                AppEventHandler.ResetLostAddGames();
            }
            else
            {
                AppEventHandler.UpdateLostAddGames();
            }
        }
        else
        {
            // Wins at levels 1 to 10 use the same every-second-game counter scheme as losses; from
            // level 11 every win requests an ad.
            if (LevelLoader.instance.level <= limitLevel)
            {
                if (AppEventHandler.GetWonAddGames() >= AppEventHandler.WonRacesBetweenAds)
                {
                    ShowPromotion("score-menu");
                    AppEventHandler.ResetWonAddGames();
                }
                else
                {
                    AppEventHandler.UpdateWonAddGames();
                }
            }
            else
            {
                ShowPromotion("score-menu");
            }    
        }
    }

    /// <summary>
    /// Shows the loaded AdMob ad and records a breadcrumb. Callers set showingAd first.
    /// </summary>
    private void showAdMobPremium()
    {
        admobAds.showAdmobAd();
        BreadCrumbsReport.Log(string.Format("ADS - Show Admob Premium Ad"));
    }

    private void OnApplicationDidBecomeActive()
    {
    }

    /// <summary>
    /// Shows the interstitial for the given placement tag, but only on mobile and only when no ad
    /// is up. It does not check whether that placement has been fetched.
    /// </summary>
    public static void ShowPromotion(string tag, bool showBeforeTutorial = false)
    {
        if (AppEventHandler.IsiOSorAndroid && !showingAd)
        {
            Bridge.showHZInterstitialAd(tag);
        }
    }

    /// <summary>
    /// If a rewarded video is ready it is shown. Otherwise a fetch is started for later and the
    /// player is told now. The reward itself is granted later, in IncentivizedAdDisplayListener.
    /// </summary>
    public static void ShowIncentiviced(string id)
    {
        if (Bridge.isAvailableHZIncentivizedAd(id))
        {
            Bridge.showHZIncentivizedAd(id);
            BreadCrumbsReport.Log(string.Format("ADS - Show Incentivized Ad"));
        }
        else
        {
            Bridge.fetchHZIncentivizedAd(id);
            Bridge.showMessage("Video not available", "Oops, sorry but we are out of videos. Please try again later.");
        }
    }

    #region Listeners
    private void badgeCountRequestSucceededEvent(int badgeCount)
    {
    }

    private void badgeCountRequestFailedEvent(string error)
    {
    }

    /// <summary>
    /// Receives state strings from Bridge for interstitials and videos; a state not listed below is
    /// ignored. Setting Time.timeScale to 0 on show stops gameplay behind the ad, and hide or
    /// failed restores it to 1.
    /// </summary>
    private void InterstitialAdDisplayListener(string state, string tag)
    {
        if (state.Equals("show"))
        {
            Bridge.logEventGoogleAnalytics("Ads", "Show Static", tag + (Database.IsFTUE() ? "_ftue" : string.Empty), null);
            if (Database.LoadSound())
            {
                EventManager.OnPauseAudioListener();
            }
            showingAd = true;
            Time.timeScale = 0;
        }
        else if (state.Equals("hide"))
        {
            // Marks the first ad as done, so a late AdMob load cannot be shown afterward.
            if (firstAd)
            {
                firstAd = false;
            }
            showingAd = false;
            if (Database.LoadSound())
            {
                EventManager.OnUnpauseAudioListener();
            }
            // Refetches all four placements after each hide, so the next ShowPromotion has a fresh
            // ad ready.
            Bridge.fetchHZInterstitialAd("main-menu");
            Bridge.fetchHZInterstitialAd("score-menu");
            Bridge.fetchHZInterstitialAd("win-menu");
            Bridge.fetchHZInterstitialAd("lose-menu");
            Time.timeScale = 1;

            BreadCrumbsReport.Log(string.Format("ADS - Interstitial ad hided"));
        }
        else if (state.Equals("failed"))
        {
            // Same reset as hide but without refetching, so a failed placement is not loaded again
            // here.
            if (firstAd)
            {
                firstAd = false;
            }
            showingAd = false;
            if (Database.LoadSound())
            {
                EventManager.OnUnpauseAudioListener();
            }
            Time.timeScale = 1;
            BreadCrumbsReport.Log(string.Format("ADS - Interstitial ad failed"));
        }
        else if (state.Equals("audio_starting"))
        {
            // Handles ads with sound that start or stop audio independently of show and hide.
            if (Database.LoadSound())
            {
                EventManager.OnPauseAudioListener();
            }
        }
        else if (state.Equals("audio_finished"))
        {
            if (Database.LoadSound())
            {
                EventManager.OnUnpauseAudioListener();
            }
        }
    }

    /// <summary>
    /// Rewarded-video lifecycle. Show and hide freeze and restore game time like interstitials,
    /// while the result states decide whether the reward is paid.
    /// </summary>
    private void IncentivizedAdDisplayListener(string state, string tag)
    {
        if (state.Equals("show"))
        {
            if (Database.LoadSound())
            {
                EventManager.OnPauseAudioListener();
            }
            Debug.Log("SHOWING INCENTIVIZED AD!!!!!!");
            showingAd = true;
            Time.timeScale = 0;
        }
        else if (state.Equals("hide"))
        {
            if (Database.LoadSound())
            {
                EventManager.OnUnpauseAudioListener();
            }
            Debug.Log("HIDING INCENTIVIZED AD!!!!!!");
            // Only the "freecoins" placement is refetched, whatever tag was shown.
            Bridge.fetchHZIncentivizedAd("freecoins");
            showingAd = false;
            Time.timeScale = 1;

            BreadCrumbsReport.Log(string.Format("ADS - Incentivized ad hided"));
        }
        else if (state.Equals("failed"))
        {
            showingAd = false;
            Time.timeScale = 1;
            Debug.Log("INCENTIVIZED AD FAILED!!!!!!");
            // A failed video both clears the showing state and tells the player no video is
            // available.
            Bridge.showMessage("Video not available", "Oops, sorry but we are out of videos. Please try again later.");
            if (Database.LoadSound())
            {
                EventManager.OnUnpauseAudioListener();
            }
            BreadCrumbsReport.Log(string.Format("ADS - Incentivized ad failed"));
        }
        else if (state.Equals("audio_starting"))
        {
            if (Database.LoadSound())
            {
                EventManager.OnPauseAudioListener();
            }
        }
        else if (state.Equals("audio_finished"))
        {
            if (Database.LoadSound())
            {
                EventManager.OnUnpauseAudioListener();
            }
        }
        else if (state.Equals("incentivized_result_complete"))
        {
            // A completed view is logged, then OnWatchVideoCoins raises the reward event.
            Bridge.logEventGoogleAnalytics("Ads", "Show Rewarded", tag + (Database.IsFTUE() ? "_ftue" : string.Empty), null);

            Time.timeScale = 1;
            if (Database.LoadSound())
            {
                EventManager.OnUnpauseAudioListener();
            }
            EventManager.OnWatchVideoCoins();
            BreadCrumbsReport.Log(string.Format("ADS - Incentivized ad conpleted"));
        }
        else if (state.Equals("incentivized_result_incomplete"))
        {
            // An incomplete view restores time and audio but grants nothing.
            Time.timeScale = 1;
            if (Database.LoadSound())
            {
                EventManager.OnUnpauseAudioListener();
            }
            BreadCrumbsReport.Log(string.Format("ADS - Incentivized ad incomplete"));
        }
    }
    #endregion
    #endregion
}
