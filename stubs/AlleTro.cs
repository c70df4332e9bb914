// Stand-in for the maker's native plug-in (AlleTro): Heyzap and AdMob ads, analytics, game services, billing and
// native dialogs, as a device would answer them. Every callback is a public static delegate field, so that a test
// can raise it as the device would. The store never completes a purchase by itself.
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using UnityEngine;

namespace AlleTro
{
    public class AdMobAds
    {
        private string adUnit;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;

        public static AdMobAds Create(string adUnit)
        {
            return new AdMobAds { adUnit = adUnit };
        }

        public void requestAdmobAd()
        {
            if (!string.IsNullOrEmpty(adUnit))
            {
                Debug.Log("AdMob: ad loaded for " + adUnit);
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                Debug.Log("AdMob: no ad unit, the ad failed to load");
                OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs());
            }
        }

        // The ad opens and the player closes it.
        public void showAdmobAd()
        {
            Debug.Log("AdMob: ad opening");
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            Debug.Log("AdMob: ad closed");
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void destroyAdMobAd()
        {
        }
    }

    // The native dialog on screen is printed; the player's answer comes back through OnComplete.
    public class Dialog
    {
        public static Dialog open;
        private string yes;

        public event Action<bool> OnComplete;

        public static Dialog Create(string title, string message, string yes, string no)
        {
            Debug.Log(string.Format("Dialog: {0} - {1} [{2}] [{3}]", title, message, yes, no));
            open = new Dialog { yes = yes };
            return open;
        }

        // The player presses the button with this label.
        public void Answer(string label)
        {
            open = null;
            OnComplete?.Invoke(label == yes);
        }
    }

    public static class Bridge
    {
        #region Callbacks
        public static Action<string, string> InterstitialAdDisplayListenerDelegate;
        public static Action<string, string> IncentivizedAdDisplayListenerDelegate;
        public static Action<string, string> VideoAdDisplayListenerDelegate;
        public static Action OnPlayerDisconnected;
        public static Action<bool> OnGameCenterAuth;
        public static Action<bool, int> OnScoreLoaded;
        public static Action<bool> OnBillingConnected;
        public static Action<bool> OnRetrieveProductFinished;
        public static Action<bool, string, string> OnProductConsumed;
        public static Action<string, string, string, bool> OnTransactionComplete;
        public static Action<bool> OnStoreKitInitComplete;
        #endregion

        #region Device state
        public static bool IsPlayerConnected;
        public static bool IsStoreLoaded;
        public static bool IsConnected;
        public static readonly List<string> products = new List<string>();
        public static readonly Dictionary<string, string> localizedPrices = new Dictionary<string, string>();
        public static readonly Dictionary<string, int> scores = new Dictionary<string, int>();
        public static readonly HashSet<string> achievements = new HashSet<string>();
        private static readonly HashSet<string> videos = new HashSet<string>();
        #endregion

        #region Heyzap Ads
        public static void startHeyzapAds(string publisherId, string options)
        {
        }

        public static void setDisplayListenerHeyzapAds(string listener)
        {
        }

        public static void fetchHZInterstitialAd(string tag)
        {
            Debug.Log("Heyzap: fetch interstitial " + tag);
        }

        public static void showHZInterstitialAd(string tag)
        {
            Debug.Log("Heyzap: interstitial " + tag);
            InterstitialAdDisplayListenerDelegate?.Invoke("show", tag);
            InterstitialAdDisplayListenerDelegate?.Invoke("hide", tag);
        }

        public static void fetchHZIncentivizedAd(string id)
        {
            videos.Add(id);
        }

        public static bool isAvailableHZIncentivizedAd(string id)
        {
            return videos.Contains(id);
        }

        public static void showHZIncentivizedAd(string id)
        {
            videos.Remove(id);
            IncentivizedAdDisplayListenerDelegate?.Invoke("show", id);
            IncentivizedAdDisplayListenerDelegate?.Invoke("incentivized_result_complete", id);
            IncentivizedAdDisplayListenerDelegate?.Invoke("hide", id);
        }

        public static void showMediationTestSuiteHeyzapAds()
        {
            Debug.Log("Heyzap: mediation test suite");
        }
        #endregion

        #region Device
        public static void logEventGoogleAnalytics(string category, string action, string label, long? value)
        {
            Debug.Log(string.Format("Analytics: {0} / {1} / {2}", category, action, label));
        }

        public static void showMessage(string title, string message)
        {
            Debug.Log(string.Format("Message: {0} - {1}", title, message));
        }

        public static void EnableImmersiveMode()
        {
            Debug.Log("Immersive mode");
        }

        public static void addEventListener(string eventName)
        {
            Debug.Log("Listening to " + eventName);
        }
        #endregion

        #region Game Services
        public static void initGameCenterManager()
        {
            Debug.Log("Game services: player signed in");
            IsPlayerConnected = true;
            OnGameCenterAuth?.Invoke(true);
        }

        public static void reportScore(int score, string leaderboardId)
        {
            int best;
            scores.TryGetValue(leaderboardId, out best);
            scores[leaderboardId] = Math.Max(best, score);
        }

        public static void loadCurrentPlayerScore(string leaderboardId)
        {
            int score;
            scores.TryGetValue(leaderboardId, out score);
            OnScoreLoaded?.Invoke(true, score);
        }

        public static void showLeaderboard(string leaderboardId)
        {
            Debug.Log("Game services: leaderboard " + leaderboardId);
        }

        public static void UnlockAchievement(string achievementId)
        {
            achievements.Add(achievementId);
            Debug.Log("Game services: achievement " + achievementId);
        }
        #endregion

        #region Billing
        public static void addProduct(string productId)
        {
            products.Add(productId);
        }

        public static void SubscribeInAppPurchases()
        {
        }

        public static void loadStore()
        {
            Debug.Log("Billing: store loaded");
            IsStoreLoaded = true;
            IsConnected = true;
            OnBillingConnected?.Invoke(true);
        }

        public static void RetrieveProducDetails()
        {
            OnRetrieveProductFinished?.Invoke(products.Count > 0);
        }

        public static string getProductLocalizedPrice(string productId)
        {
            string price;
            return localizedPrices.TryGetValue(productId, out price) ? price : string.Empty;
        }

        public static void Consume(string productId)
        {
            if (products.Contains(productId))
            {
                OnProductConsumed?.Invoke(true, productId, null);
            }
            else
            {
                OnProductConsumed?.Invoke(false, productId, "Unknown product " + productId);
            }
        }
        #endregion
    }
}
