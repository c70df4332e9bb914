/*
 * Acts as the app-wide lifecycle singleton. It records the start time, detects mobile, wires
 * Bridge events for game services and in-app billing, and saves state through Database on pause,
 * game end and quit. Billing runs as a chain of callbacks: InitBilling calls loadStore,
 * OnBillingConnected requests product details, OnRetriveProductsFinised calls InitPurchasesPrices,
 * and that fills the five cached price strings. A purchase flows from OnTransactionComplete to
 * Bridge.Consume, then OnProductConsumed, then ShopManager crediting coins. Game-service sign-in
 * is retried across launches up to a stored attempt limit, and leaderboard scores and achievements
 * are reconciled once the player's online score loads.
 */
using System;
using UnityEngine;
using AlleTro;
using Parse;
using Reports;
using UnityEngine.UI;
using System.IO;

/// <summary>
/// Asset type holding store products, bundle settings and achievement thresholds, loaded through
/// Instance.
/// </summary>
[ExecuteInEditMode]
[CreateAssetMenu(fileName = "AppEventHandlerData", menuName = "Template/AppEventHandlerData", order = 1)]
public class AppEventHandlerData : ScriptableObject
{
    #region Enums
    /// <summary>
    /// One coin pack. Its position in coinPacks plus one is the pack number passed to ShopManager.
    /// </summary>
    [Serializable()]
    public class ProductData
    {
        public string productIdIOS;
        public string productIdAndroid;
        public string analyticsName;
        public string gameDataId;
        public string analyticsAffiliation;
        public int coinsAmount;
    }

    /// <summary>
    /// Store account selector; the account property below reads only accountAndroid.
    /// </summary>
    public enum Account
    {
        None,
        AlleTro,
        Wellanor,
        Dradarel,
        JalviTra,
    };

    public enum PrizeType
    {
        Free,
        Coins,
        Euros,
    };
    #endregion

    #region Variables
    private static AppEventHandlerData instance = null;

    /// <summary>
    /// Order matters. InitPurchasesPrices reads indices 0 to 4, so fewer than five entries throws
    /// IndexOutOfRangeException. Product-id lookups walk the array from the start.
    /// </summary>
    public ProductData[] coinPacks;

    [Header("Hay que configurar este campo antes de auto-configurar el juego.")]
    public string codeGame = "D030";
    public Account accountiOS = Account.Wellanor;
    public Account accountAndroid = Account.Wellanor;

    public string bundleVersionFree = "1.0.0";
    public string bundleVersionFull = "1.0.0";
    public string bundleVersionAndroid = "1.0.0";
    public int bundleVersionCodeAndroid = 1;
    public int bundleDevelVersionIOS = 1;
    public int bundleDevelVersionAndroid = 1;

    public string bundleIdFree = "com.Car.Speed.Racing.CSR";
    public string bundleIdFull = "com.Car.Speed.Racing.CSR";
    public string bundleIdAndroid = "com.Car.Speed.Racing.CSR";

    public string gameNameFree = "Car Speed Racing";
    public string gameNameFull = "Car Speed Racing";
    public string gameNameAndroid = "Car Speed Racing";

    public string companyNameiOS = "AlleTro Apps S.L";
    public string companyNameAndroid = "Wellanor Games";

    public string base64KeyAndroid = string.Empty;

    public string leaderboardIdFree = "gc.topspeedrunnerfree.wellanorgames.com";
    public string leaderboardIdFull = "gc.topspeedrunnerfree.wellanorgames.com";
    public string leaderboardIdAndroid = "gc.topspeedrunnerfree.wellanorgames.com";
    /// <summary>
    /// Paired by index with AchievementPoints; the two arrays are walked together in OnScoreLoaded.
    /// </summary>
    public string[] Achievements = {
        "achievement_slow",
        "achievement_regular",
        "achievement_fast",
        "achievement_faster",
        "achievement_the_fastest"};
    /// <summary>
    /// Highscore thresholds. A highscore of 3200, for example, unlocks the first three achievements
    /// (500, 1500 and 3000).
    /// </summary>
    public int[] AchievementPoints = { 500, 1500, 3000, 4500, 6000 };

    private AppEventHandlerData()
    {

    }

    /// <summary>
    /// Each accessor in this run returns its Android field; none of them reads the iOS, free or
    /// full fields.
    /// </summary>
    public Account account
    {
        get
        {
            return accountAndroid;
        }
    }

    public int BundleDevelVersion
    {
        get
        {
            return bundleDevelVersionAndroid;
        }
    }

    public string Base64KeyAndroid
    {
        get
        {
            return base64KeyAndroid;
        }
    }

    public string BundleVersion
    {
        get
        {
            return bundleVersionAndroid;
        }
    }

    public string BundleId
    {
        get
        {
            return bundleIdAndroid;
        }
    }

    public string GameName
    {
        get
        {
            return gameNameAndroid;
        }
    }

    public string CompanyName
    {
        get
        {
            return companyNameAndroid;
        }
    }

    public string LeaderboardId
    {
        get
        {
            return leaderboardIdAndroid;
        }
    }

    public static AppEventHandlerData Instance
    {
        get
        {
            if (instance == null)
            {
                // Loads an asset named exactly "AppEventHandlerData" from Resources. If none
                // exists, a default in-memory instance is created so callers never get null.
                instance = Resources.Load("AppEventHandlerData") as AppEventHandlerData;

                if (instance == null)
                {
                    instance = ScriptableObject.CreateInstance<AppEventHandlerData>();
                }
            }
            return instance;
        }
    }
    #endregion
}

public class AppEventHandler : MonoBehaviour
{
    #region Variables
    private static AppEventHandler instance;

    /// <summary>
    /// Set in Awake; false in the editor and on desktop players.
    /// </summary>
    private static bool isiOSorAndroid;
    private static bool enterBackground;
    /// <summary>
    /// When set, OnApplicationQuit deletes saved data instead of saving it.
    /// </summary>
    private static bool resetMode;

    /// <summary>
    /// Each stays an empty string until InitPurchasesPrices succeeds.
    /// </summary>
    private static string pack1LocalizedPrice = string.Empty;
    private static string pack2LocalizedPrice = string.Empty;
    private static string pack3LocalizedPrice = string.Empty;
    private static string pack4LocalizedPrice = string.Empty;
    private static string pack5LocalizedPrice = string.Empty;

    private static DateTime initDate;

    /// <summary>
    /// Launch-count limit for automatic sign-in attempts; see initGameCenter.
    /// </summary>
    private int maxConnectionAttemps = 3;

    private bool checkPurchases;

    /// <summary>
    /// Static guard, so billing products and listeners are registered once per process.
    /// </summary>
    private static bool listenersAddedBilling;

    /// <summary>
    /// Both counters start at 1 and go back to 1 when reset. With a threshold of 2, an ad shows on
    /// every second qualifying game.
    /// </summary>
    public static int LostRacesBetweenAds = 2;
    private static int lostAddGames = 1;
    public static int WonRacesBetweenAds = 2;
    private static int wonAddGames = 1;

    public static bool IsiOSorAndroid { get { return isiOSorAndroid; } }
    public static bool EnterBackground { get { return enterBackground; } set { enterBackground = value; } }
    public static DateTime InitDate { get { return initDate; } }
    public static string Pack1LocalizedPrice { get { return pack1LocalizedPrice; } }
    public static string Pack2LocalizedPrice { get { return pack2LocalizedPrice; } }
    public static string Pack3LocalizedPrice { get { return pack3LocalizedPrice; } }
    public static string Pack4LocalizedPrice { get { return pack4LocalizedPrice; } }
    public static string Pack5LocalizedPrice { get { return pack5LocalizedPrice; } }
    #endregion

    #region LifeCycle
    private void Awake()
    {
        Debug.Log("Awake");
        // A duplicate destroys itself and returns before any initialization runs, so the setup
        // below happens only once.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }
        StartInitDate();

        // Computed after the singleton check. AdsManager reads it in its Start.
        isiOSorAndroid = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;

        InitIOS();
        // Runs on every platform, not only Android.
        InitAndroid();

        EventManager.InitGameCenter += initGameCenterHandler;
        EventManager.EndGame += endGameHandler;

        InitBilling();

        DontDestroyOnLoad(gameObject);
    }

    // Use this for initialization
    void Start()
    {
        // Requires DailyRewards.instance and a scene object named "MapScene" to exist when this
        // starts.
        ShowDailyRewardPopUp();
    }

    // Update is called once per frame
    void Update()
    {
        // The Android back button arrives as Escape. Each press creates a new confirmation dialog.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            Dialog dialog = Dialog.Create("Quit", "Are you sure you want to quit app?", "Yes", "No");
            dialog.OnComplete += OnQuitDialogComplete;
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Only sets the flag; the actual wipe happens in OnApplicationQuit.
    /// </summary>
    public static void ResetMode()
    {
        resetMode = true;
    }

    public static void UpdateLostAddGames()
    {
        lostAddGames++;
    }

    public static void ResetLostAddGames()
    {
        lostAddGames = 1;
    }

    public static int GetLostAddGames()
    {
        return lostAddGames;
    }

    public static void UpdateWonAddGames()
    {
        wonAddGames++;
    }

    public static void ResetWonAddGames()
    {
        wonAddGames = 1;
    }

    public static int GetWonAddGames()
    {
        return wonAddGames;
    }
    #endregion

    #region Private Methods
    private void StartInitDate()
    {
        initDate = DateTime.Now;
    }

    /// <summary>
    /// GameObject.Find returns null when no "MapScene" object exists, and the GetComponent call
    /// would then throw.
    /// </summary>
    private void ShowDailyRewardPopUp()
    {
        DailyRewards.instance.CheckRewards();
        if (DailyRewards.instance.availableReward > 0)
        {
            GameObject.Find("MapScene").GetComponent<MapScene>().DailyRewardsButtonClick();
        }
    }

    #region Game Socials
    private void InitIOS()
    {

    }

    private void InitAndroid()
    {
        // Listener names are registered with Bridge before the matching delegates are attached,
        // for each event.
        Bridge.EnableImmersiveMode();

        Bridge.addEventListener("PLAYER_DISCONNECTED");
        Bridge.OnPlayerDisconnected += OnPlayerDisconnected;

        #region Game Services
        Bridge.addEventListener("GAME_CENTER_PLAYER_AUTHENTICATED");
        Bridge.addEventListener("GAME_CENTER_LEADERBOARD_SCORE_LOADED");
        Bridge.OnGameCenterAuth += OnGameCenterAuth;
        Bridge.OnScoreLoaded += OnScoreLoaded;

        // Starts a sign-in attempt right away, during Awake.
        initGameCenter();
        #endregion
    }

    /// <summary>
    /// Reads the stored connection flag rather than asking the service live.
    /// </summary>
    public static bool IsPlayerGameCenterAuthenticated()
    {
        return Database.LoadPlayerConnected();
    }
    #endregion

    #region In App Billing
    private void InitBilling()
    {
        if (!listenersAddedBilling)
        {
            // Registers every Android product id before loadStore, so the store knows the full
            // product list.
            foreach (AppEventHandlerData.ProductData product in AppEventHandlerData.Instance.coinPacks)
            {
                #region ANDROID
                Bridge.addProduct(product.productIdAndroid);
                #endregion
            }
            #region ANDROID LISTENER
            Bridge.addEventListener("ON_PRODUCT_PURCHASED");
            Bridge.addEventListener("ON_PRODUCT_CONSUMED");
            Bridge.OnProductConsumed += OnProductConsumed;
            #endregion ANDROID

            Bridge.addEventListener("ON_BILLING_SETUP_FINISHED");
            Bridge.OnBillingConnected += OnBillingConnected;

            Bridge.OnTransactionComplete += OnTransactionComplete;

            Bridge.SubscribeInAppPurchases();
            // Starts the billing chain that continues in OnBillingConnected.
            Bridge.loadStore();
            listenersAddedBilling = true;
        }
    }

    public static void InitPurchasesPrices()
    {
        // Prices are read only once the store is loaded and connected; otherwise the store load is
        // requested again and the prices stay empty for now.
        if (Bridge.IsStoreLoaded && Bridge.IsConnected)
        {
            #region ANDROID
            pack1LocalizedPrice = Bridge.getProductLocalizedPrice(AppEventHandlerData.Instance.coinPacks[0].productIdAndroid);
            pack2LocalizedPrice = Bridge.getProductLocalizedPrice(AppEventHandlerData.Instance.coinPacks[1].productIdAndroid);
            pack3LocalizedPrice = Bridge.getProductLocalizedPrice(AppEventHandlerData.Instance.coinPacks[2].productIdAndroid);
            pack4LocalizedPrice = Bridge.getProductLocalizedPrice(AppEventHandlerData.Instance.coinPacks[3].productIdAndroid);
            pack5LocalizedPrice = Bridge.getProductLocalizedPrice(AppEventHandlerData.Instance.coinPacks[4].productIdAndroid);

            Debug.Log(string.Format("Precio 1: {0}, Precio 2: {1}, Precio 3: {2}, Precio 4: {3}, Precio 5: {4}",
                pack1LocalizedPrice, pack2LocalizedPrice, pack3LocalizedPrice, pack4LocalizedPrice, pack5LocalizedPrice));
            #endregion ANDROID
        }
        else
        {
            Bridge.loadStore();
        }

    }
    #endregion

    #region Listeners
    #region User GameCenter
    private void initGameCenterHandler(object sender, EventArgs e)
    {
        initGameCenter();
    }
    /// <summary>
    /// If already connected, it reports success immediately, which sets the connected flag and
    /// resets attempts to 0 before they are read below.
    /// </summary>
    private void initGameCenter()
    {
        if (Bridge.IsPlayerConnected)
        {
            OnGameCenterAuth(true);
        }
        int connectionAttemps = Database.LoadPlayerConnectionAttemps();
        #region Established connection
        // Example: stored attempts of 0, 1 and 2 each try again and increment. At 3 no further
        // automatic attempt is made until a successful sign-in resets the count to 0.
        if (Database.LoadPlayerConnected() || connectionAttemps < maxConnectionAttemps)
        {
            connectionAttemps++;
            Database.SavePlayerConnectionAttemps(connectionAttemps);
            // The attempt count is saved before the sign-in call, so a crash during sign-in still
            // counts as an attempt.
            Database.SaveToDisk();
            Bridge.initGameCenterManager();
        }
        #endregion
    }
    #endregion

    #region Life Cycle
    private void OnApplicationPause(bool paused)
    {
        // Saves on both pause and resume, since the paused value is not checked.
        Database.SaveToDisk();
    }

    private void OnApplicationDidEnterBackground()
    {
    }

    private void OnApplicationWillResignActive()
    {
    }

    private void endGameHandler(object sender, GameResultEventArgs e)
    {
        // Adds the stars from the "Board" object to the stored last score, so LastScore
        // accumulates across games; for example, 1200 plus 3 stars gives 1203.
        int score = GameObject.Find("Board").GetComponent<Board>().star + Database.LoadLastScore();
        Database.SaveLastScore(score);
        GameData.instance.UpdateAchievements(score);
        if (score > Database.LoadHighscore())
        {
            Database.SaveHighscore(score);
            // The score goes to the leaderboard only when it is a new highscore and the stored
            // flag says the player is connected.
            if (IsPlayerGameCenterAuthenticated())
            {
                Bridge.reportScore(score, AppEventHandlerData.Instance.LeaderboardId);
            }
        }
        Database.SaveToDisk();
    }

    private void OnApplicationQuit()
    {
        // Normal quit saves life info and play time. Reset mode deletes the game data file and
        // every PlayerPrefs key without saving first.
        if (!resetMode)
        {
            if (Configure.instance != null)
            {
                Configure.instance.SaveLifeInfo();
            }
            Database.UpdateTimePlaying();
            Database.SaveToDisk();
        }
        else
        {
            Debug.Log("FILE DELETION");
            Debug.Log(Application.persistentDataPath + "/" + Configure.game_data);
            if (File.Exists(Application.persistentDataPath + "/" + Configure.game_data))
            {
                File.Delete(Application.persistentDataPath + "/" + Configure.game_data);
            }
            PlayerPrefs.DeleteAll();
        }
    }

    private void OnQuitDialogComplete(bool result)
    {
        // Quits only on the dialog's "Yes" result.
        if (result)
        {
            Application.Quit();
        }
    }
    #endregion

    #region GameService
    private void OnPlayerDisconnected()
    {
        // Persists the disconnect, so IsPlayerGameCenterAuthenticated returns false afterward.
        Database.SavePlayerConnected(false);
        Database.SaveToDisk();
    }

    private void OnGameCenterAuth(bool resultIsSucceeded)
    {
        if (resultIsSucceeded)
        {
            // Success clears the retry count, so future launches attempt sign-in again.
            Database.SavePlayerConnected(true);
            Database.SavePlayerConnectionAttemps(0);

            // Is showing leaderboards?
            if (Database.LoadShowingLeaderboard())
            {
                Database.SaveShowingLeaderboard(false);
                Bridge.showLeaderboard(AppEventHandlerData.Instance.LeaderboardId);
            }

            // Loading the online score continues in OnScoreLoaded.
            Bridge.loadCurrentPlayerScore(AppEventHandlerData.Instance.LeaderboardId);
        }
    }

    private void OnScoreLoaded(bool resultIsSucceeded, int loadedScore)
    {
        // After loading the score of the player, if the player has score locally it is report to GameCenter online for the current leaderboard

        if (resultIsSucceeded)
        {
            // The online score wins when higher: it is saved locally and the UI is refreshed.
            if (loadedScore > Database.LoadHighscore())
            {
                Database.SaveHighscore(loadedScore);
                Database.SaveToDisk();
                EventManager.OnUpdateUIHighscore();
            }
            // The local score is pushed when higher; for example, local 5000 against online 4000
            // reports 5000. Equal scores or a zero highscore report nothing.
            if (Database.LoadHighscore() > 0 && Database.LoadHighscore() > loadedScore)
            {
                Bridge.reportScore(Database.LoadHighscore(), AppEventHandlerData.Instance.LeaderboardId);
            }
            // Unlocks every achievement whose threshold the current highscore reaches;
            // already-unlocked ones are requested again.
            for (int i = 0; i < AppEventHandlerData.Instance.AchievementPoints.Length; i++)
            {
                if (Database.LoadHighscore() >= AppEventHandlerData.Instance.AchievementPoints[i])
                {
                    Bridge.UnlockAchievement(AppEventHandlerData.Instance.Achievements[i]);
                }
            }
        }
    }
    #endregion GameService

    #region IN APP PURCHASE EVENTS
    #region ANDROID
    /// <summary>
    /// Database.Buying is cleared on both success and failure. On success, coins are credited only
    /// after the consume callback.
    /// </summary>
    private void OnTransactionComplete(string state, string productIdentifier, string error, bool isSuccess)
    {
        if (isSuccess)
        {
            OnProcessingPurchasedProduct(productIdentifier);
            Database.Buying = false;
            BreadCrumbsReport.Log(string.Format("CORE - Product {0} buyed", productIdentifier));
        }
        else
        {
            Debug.Log("ERROR: " + error);
            Database.Buying = false;
            BreadCrumbsReport.Log(string.Format("CORE - Product {0} purchase failed.", productIdentifier));
        }
    }

    private void OnProcessingPurchasedProduct(string packId)
    {
        foreach (AppEventHandlerData.ProductData product in AppEventHandlerData.Instance.coinPacks)
        {
            // Consume is called once for each pack whose Android id matches, so duplicated ids
            // would consume more than once.
            if (product.productIdAndroid == packId)
            {
                Bridge.Consume(packId);
            }
        }
    }

    public void OnProductConsumed(bool isSuccess, string productIdentifier, string error)
    {
        if (isSuccess)
        {
            // Consumption success is the point where coins are actually credited.
            OnProcessingConsumeProduct(productIdentifier);
        }
        else
        {
            Debug.Log("ERROR: " + error);
            Database.Buying = false;
        }
    }

    private static void OnProcessingConsumeProduct(string packId)
    {
        for (int i = 0; i < AppEventHandlerData.Instance.coinPacks.Length; ++i)
        {
            AppEventHandlerData.ProductData product = AppEventHandlerData.Instance.coinPacks[i];
            if (packId == product.productIdAndroid)
            {
                // Passes the pack number as index plus one; the third pack, at index 2, is
                // reported as pack 3. Ids that match no pack credit nothing.
                ShopManager.instance.CompleteCoinsPurchase(product.coinsAmount, i + 1);
                return;
            }
        }
    }

    #region NEW
    private void OnBillingConnected(bool isSuccess)
    {
        // Unsubscribes first, so this handler runs once. A failed connection ends the chain and
        // leaves the prices empty.
        Bridge.OnBillingConnected -= OnBillingConnected;
        if (isSuccess)
        {
            Bridge.addEventListener("ON_RETRIEVE_PRODUC_FINISHED");
            Bridge.OnRetrieveProductFinished += OnRetriveProductsFinised;
            Bridge.RetrieveProducDetails();
        }
    }

    private void OnRetriveProductsFinised(bool isSuccess)
    {
        // Also runs once. On success, the prices are filled through InitPurchasesPrices.
        Bridge.OnRetrieveProductFinished -= OnRetriveProductsFinised;
        if (isSuccess)
        {
            checkPurchases = true;
            InitPurchasesPrices();
        }
        else
        {
            Debug.Log("Retrieve NON successful...");
        }
    }
    #endregion NEW
    #endregion ANDROID

    #region IOS
    private void OnStoreKitInitComplete(bool resultIsSucceeded)
    {
        if (resultIsSucceeded)
        {
            // Unsubscribes only on success, so a failed init leaves the handler attached for a
            // later callback.
            Bridge.OnStoreKitInitComplete -= OnStoreKitInitComplete;
            InitPurchasesPrices();
        }
    }

    private void OnRestoreComplete(bool resultIsSucceeded)
    {
        if (resultIsSucceeded)
        {
            Bridge.showMessage("Restore Succeeded", "Your purchases has been restored successfully.");
        }
        else
        {
            Bridge.showMessage("Restore Failed", "An error occurred while restoring your purchases. Please try again later.");
        }
    }

    private void UnlockProducts(string productIdentifier, bool isRestore)
    {
        for (int i = 0; i < AppEventHandlerData.Instance.coinPacks.Length; ++i)
        {
            AppEventHandlerData.ProductData product = AppEventHandlerData.Instance.coinPacks[i];
            // Matches against the iOS product id and credits the first matching pack.
            if (productIdentifier == product.productIdIOS)
            {
                ShopManager.instance.CompleteCoinsPurchase(product.coinsAmount, i + 1);
                return;
            }
        }
        // Reached only when no pack matches, because a match returns early.
        Database.SaveToDisk();
    }
    #endregion IOS
    #endregion In-App Purchases events
    #endregion LISTENERS
    #endregion
}
