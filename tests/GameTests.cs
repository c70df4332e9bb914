/*
 * Drives the one shared scene through game events, simulated input, frames and Unity messages,
 * then checks saved data, files, printed output and what the Bridge recorded. The scene and its
 * static state outlive each test, so tests first set the saved values they rely on and detach
 * their handlers afterwards. Private helpers each return the one value a test compares.
 */
using System;
using System.IO;
using System.Linq;
using AlleTro;
using UnityEngine;
using Xunit;

public class GameTests
{
    /// <summary>
    /// Key under which the Bridge holds the reported score.
    /// </summary>
    private static readonly string leaderboard = AppEventHandlerData.Instance.LeaderboardId;

    /// <summary>
    /// xUnit makes a new instance per test, so this clears earlier output and later Output calls
    /// return only this test's text.
    /// </summary>
    public GameTests()
    {
        TestScene.Output();
    }

    [Fact]
    public void PassingTheLevelAddsTheStarsAndReportsOnlyANewHighscore()
    {
        // Null until EndGame fires, so Assert.True also fails if the event never came.
        bool? victory = null;
        EventHandler<GameResultEventArgs> endGame = (sender, e) => victory = e.IsVictory;
        EventManager.EndGame += endGame;
        // From 497 the pass reaches 500, which is three stars added, and 500 beats the zero
        // highscore, so it is reported.
        Database.SaveLastScore(497);
        Database.SaveHighscore(0);
        Database.SavePlayerConnected(true);
        Bridge.scores.Clear();
        Bridge.achievements.Clear();

        Scene.testPassLevelButton.OnClick();
        PlayerLoop.Frame();
        // Detached before the asserts, because EventManager is static and a failing assert would
        // leave the handler on it.
        EventManager.EndGame -= endGame;

        Assert.True(victory);
        Assert.Equal(500, Database.LoadLastScore());
        Assert.Equal(500, Database.LoadHighscore());
        Assert.Equal(500, Bridge.scores[leaderboard]);
        Assert.Equal(new[] { "achievement_slow" }, Bridge.achievements);

        // With the highscore at 10000, a further victory reports no score.
        Database.SaveHighscore(10000);
        Bridge.scores.Clear();
        EventManager.OnEndGame(true);
        Assert.Empty(Bridge.scores);
    }

    [Fact]
    public void BackKeyQuitsOnlyWhenThePlayerSaysYes()
    {
        // No comes first, because after Yes the application is no longer playing.
        bool[] playing = { Back("No"), Back("Yes") };
        // Restored so later tests see a running application.
        Application.isPlaying = true;

        Assert.Equal(new[] { true, false }, playing);
    }

    [Fact]
    public void PauseSavesAndQuitKeepsTheGameDataUnlessInResetMode()
    {
        string prefsFile = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        string gameDataFile = Path.Combine(Application.persistentDataPath, Configure.game_data);
        File.Delete(prefsFile);
        GameObject.Find("AppEventHandler").SendMessage("OnApplicationPause", true);
        Assert.True(File.Exists(prefsFile));

        // Even with the prefs wiped, quitting writes the game data file, starting with the
        // configured lives on their own line.
        PlayerPrefs.DeleteAll();
        PlayerLoop.Quit();
        Assert.StartsWith(Configure.instance.lives + "\n", File.ReadAllText(gameDataFile));
        Assert.False(Database.IsFTUE());

        // In reset mode, quitting deletes the game data file and saves the prefs as an empty JSON
        // object.
        AppEventHandler.ResetMode();
        PlayerLoop.Quit();
        Assert.False(File.Exists(gameDataFile));
        Assert.Equal("{}", File.ReadAllText(prefsFile));
    }

    [Fact]
    public void DailyRewardPopupOpensOnStartUnlessTodaysRewardWasCollected()
    {
        // Reward 3 taken today gives no popup, taken yesterday offers 4, and taken two days ago
        // offers 1.
        PlayerPrefs.SetInt("LastReward", 3);

        Assert.False(PopupOnStart(0));
        Assert.True(PopupOnStart(1));
        Assert.Equal(4, DailyRewards.instance.availableReward);
        Assert.True(PopupOnStart(2));
        Assert.Equal(1, DailyRewards.instance.availableReward);
    }

    [Fact]
    public void SignInIsTriedThreeTimesUntilThePlayerFirstConnectsThenAlways()
    {
        Database.SavePlayerConnected(false);
        // With three recorded attempts and no earlier connection, no further try is made.
        Database.SavePlayerConnectionAttemps(3);
        Assert.False(SignIn());

        // At two attempts it signs in and saves the connection, after which sign-in keeps working.
        Database.SavePlayerConnectionAttemps(2);
        Assert.True(SignIn());
        Assert.True(Database.LoadPlayerConnected());
        Assert.True(SignIn());

        Bridge.OnPlayerDisconnected();
        Assert.False(Database.LoadPlayerConnected());
    }

    [Fact]
    public void SignInShowsTheAskedLeaderboardAndSyncsTheHighscore()
    {
        int updates = 0;
        EventHandler update = (sender, e) => updates++;
        EventManager.UpdateUIHighscore += update;
        Database.SaveShowingLeaderboard(true);
        Database.SavePlayerConnectionAttemps(0);
        Database.SaveHighscore(100);
        // The remote 4500 beats the local 100 and becomes the saved highscore on sign-in.
        Bridge.scores[leaderboard] = 4500;
        Bridge.achievements.Clear();

        Assert.True(SignIn());
        Assert.Contains("Game services: leaderboard " + leaderboard, TestScene.Output());
        Assert.False(Database.LoadShowingLeaderboard());
        Assert.Equal(4500, Database.LoadHighscore());
        Assert.Equal(4, Bridge.achievements.Count);

        // The higher local 7000 wins over the loaded 4500 and is posted to the leaderboard.
        Database.SaveHighscore(7000);
        Bridge.OnScoreLoaded(true, 4500);
        EventManager.UpdateUIHighscore -= update;
        Assert.Equal(7000, Bridge.scores[leaderboard]);
        Assert.Equal(1, updates);
    }

    [Fact]
    public void CoinPacksShowTheStorePricesAndCreditOnlyConsumedPurchases()
    {
        AppEventHandlerData.ProductData[] packs = AppEventHandlerData.Instance.coinPacks;
        string pack = packs[1].productIdAndroid;

        // The five price properties must match the packs' localized prices, in pack order.
        Assert.Equal(packs.Select(product => Bridge.localizedPrices[product.productIdAndroid]), new[] { AppEventHandler.Pack1LocalizedPrice,
            AppEventHandler.Pack2LocalizedPrice, AppEventHandler.Pack3LocalizedPrice, AppEventHandler.Pack4LocalizedPrice, AppEventHandler.Pack5LocalizedPrice });
        Assert.Equal(packs[1].coinsAmount, Credited(() => Bridge.OnTransactionComplete("purchased", pack, null, true)));
        // Failed, unconsumed and unknown-product answers credit nothing but still end the
        // purchase.
        Assert.Equal(0, Credited(() => Bridge.OnTransactionComplete("failed", pack, "Cancelled", false)));
        Assert.Equal(0, Credited(() => Bridge.OnProductConsumed(false, pack, "Not owned")));
        Assert.Equal(0, Credited(() => Bridge.OnTransactionComplete("purchased", "no_pack", null, true)));
    }

    [Fact]
    public void ScrollViewFitsItsImages()
    {
        Vector2 content = GameObject.Find("Content").GetComponent<RectTransform>().sizeDelta;
        Vector2 viewport = GameObject.Find("Viewport").GetComponent<RectTransform>().sizeDelta;

        // Content matches the viewport's 720 width and is taller, 1600 against 1280.
        Assert.Equal(new[] { 720f, 1600f, 720f, 1280f }, new[] { content.x, content.y, viewport.x, viewport.y });
    }

    [Fact]
    public void TestPassLevelButtonHidesItself()
    {
        // No frame runs, so the button turns itself off as soon as it is activated.
        Scene.testPassLevelButton.gameObject.SetActive(true);

        Assert.False(Scene.testPassLevelButton.gameObject.activeSelf);
    }

    private static bool Back(string answer)
    {
        // The released Escape key is read on the next frame and opens the dialog that gets the
        // answer.
        Input.keyUp = KeyCode.Escape;
        PlayerLoop.Frame();
        Dialog.open.Answer(answer);
        return Application.isPlaying;
    }

    private static bool PopupOnStart(int daysAgo)
    {
        GameObject popup = GameObject.Find("MapScene").GetComponent<MapScene>().dailyRewardsPopup;
        // Hidden first, so only this Start can have opened it.
        popup.SetActive(false);
        PlayerPrefs.SetString("LastRewardDate", DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd"));
        GameObject.Find("AppEventHandler").SendMessage("Start");
        return popup.activeSelf;
    }

    private static bool SignIn()
    {
        // Cleared so the result comes from this initialisation alone.
        Bridge.IsPlayerConnected = false;
        EventManager.OnInitGameCenter();
        return Bridge.IsPlayerConnected;
    }

    // The coins that the store's answer credits; the purchase is no longer under way after it.
    private static int Credited(Action storeAnswer)
    {
        // Takes the difference of the balance, so coins owned beforehand don't matter.
        int coins = Database.LoadCoins();
        Database.Buying = true;
        storeAnswer();
        Assert.False(Database.Buying);
        return Database.LoadCoins() - coins;
    }
}
