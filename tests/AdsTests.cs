/*
 * xUnit tests of the ads. They check the lines the game and the stubs log, plus the global
 * Time.timeScale and AudioListener.pause. Most tests raise Bridge callbacks or EventManager events
 * by hand and then read the new log text through TestScene.Output. One test runs the built program
 * as its own process. The constructor calls Output before each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AlleTro;
using UnityEngine;
using Xunit;

public class AdsTests
{
    public AdsTests()
    {
        TestScene.Output();
    }

    [Fact]
    public void StartUpAdPausesTheSoundWhileItShowsAndNoPromotionIsShown()
    {
        string startUp = TestScene.startUp;
        // IndexOf gives -1 for a missing line, so an InRange lower bound of 0 also fails when the
        // opening line was never logged.
        int opening = startUp.IndexOf("AdMob: ad opening");

        Assert.InRange(opening, 0, startUp.IndexOf("Sound paused"));
        Assert.InRange(startUp.IndexOf("AdMob: ad closed"), startUp.IndexOf("Sound paused"), startUp.IndexOf("Sound resumed"));
        Assert.DoesNotContain("Heyzap: interstitial", startUp);
    }

    [Fact]
    public void WithoutAnAdUnitTheMainMenuInterstitialIsShownInstead()
    {
        // Copies only the program files and AppEventHandlerData.json into an empty temp folder.
        // That folder is also passed as the persistent data path, so no PlayerPrefs.json from
        // earlier runs is read.
        string folder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(folder, "Resources"));
        foreach (string file in new[] { "Start.dll", "Start.deps.json", "Start.runtimeconfig.json", "Game.dll", "Stubs.dll", "Resources/AppEventHandlerData.json" })
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(folder, file));
        }
        ProcessStartInfo startInfo = new ProcessStartInfo("dotnet", new[] { "Start.dll", folder }) { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
        using (Process start = Process.Start(startInfo))
        {
            // Lets about five seconds of frames run. Closing standard input then makes ReadLine
            // return null, which ends the main loop and lets ReadToEnd finish.
            Thread.Sleep(5000);
            start.StandardInput.Close();
            string output = start.StandardOutput.ReadToEnd();

            Assert.Contains("AdMob: no ad unit, the ad failed to load", output);
            Assert.Contains("Heyzap: interstitial main-menu", output);
        }
    }

    [Fact]
    public void InterstitialStopsTheGameAndTheSoundUntilItHidesOrFails()
    {
        // Clearing PlayerPrefs leaves no TimePlaying key, so Database.IsFTUE is true. The test
        // expects the first show to be logged with the _ftue suffix, and the one after
        // UpdateTimePlaying creates the key to be logged without it.
        PlayerPrefs.DeleteAll();
        Bridge.InterstitialAdDisplayListenerDelegate("show", "win-menu");
        // A timeScale of 0 also freezes WaitForSeconds coroutines, since PlayerLoop.Frame counts
        // them down by frameTime times timeScale.
        Assert.Equal(0, Time.timeScale);
        Assert.True(AudioListener.pause);
        Bridge.InterstitialAdDisplayListenerDelegate("hide", "win-menu");
        Assert.Equal(1, Time.timeScale);
        Assert.False(AudioListener.pause);
        Bridge.InterstitialAdDisplayListenerDelegate("audio_starting", "win-menu");
        Assert.True(AudioListener.pause);
        Bridge.InterstitialAdDisplayListenerDelegate("audio_finished", "win-menu");
        Assert.False(AudioListener.pause);

        Database.UpdateTimePlaying();
        Bridge.InterstitialAdDisplayListenerDelegate("show", "win-menu");
        // A failure has to restore the game and the sound just as a hide does.
        Bridge.InterstitialAdDisplayListenerDelegate("failed", "win-menu");
        Assert.Equal(1, Time.timeScale);
        Assert.False(AudioListener.pause);
        string output = TestScene.Output();
        Assert.Contains("Show Static / win-menu_ftue" + Environment.NewLine, output);
        Assert.Contains("Show Static / win-menu" + Environment.NewLine, output);
        Assert.Contains("Heyzap: fetch interstitial lose-menu", output);
        Assert.Contains("Heyzap: fetch interstitial score-menu", output);
    }

    [Fact]
    public void RewardedVideoIsFetchedWhenMissingAndRewardsOnceWhenCompleted()
    {
        int rewards = 0;
        // The handler is removed before the asserts, so the captured counter does not keep
        // counting events raised by later tests.
        EventHandler reward = (sender, e) => rewards++;
        EventManager.WatchVideoCoins += reward;

        // No video has been fetched yet, so this call is expected to show a message. In the Bridge
        // stub, only fetchHZIncentivizedAd makes a video available.
        AdsManager.ShowIncentiviced("freecoins");
        Assert.Contains("Message: Video not available", TestScene.Output());
        // These callbacks are raised by hand, so Bridge neither fetches nor removes a video for
        // them.
        Bridge.IncentivizedAdDisplayListenerDelegate("show", "freecoins");
        Bridge.IncentivizedAdDisplayListenerDelegate("incentivized_result_complete", "freecoins");
        Assert.False(AudioListener.pause);
        AdsManager.ShowIncentiviced("freecoins");
        Bridge.IncentivizedAdDisplayListenerDelegate("incentivized_result_incomplete", "freecoins");
        EventManager.WatchVideoCoins -= reward;

        // The count of 2 includes what the second ShowIncentiviced plays. When a video was
        // fetched, the Bridge stub raises show, complete and hide for it.
        Assert.Equal(2, rewards);
        Assert.Equal(1, Time.timeScale);
        Assert.False(AudioListener.pause);
    }

    [Fact]
    public void LevelEndShowsTheScoreMenuAdEveryFewLossesAndWinsAndEveryWinPastLevelTen()
    {
        // Both counters are reset so the sequence starts from zero. At level 10 the test expects
        // only the second loss and the second win to show the score-menu ad; at level 11 it
        // expects every win to show it.
        AppEventHandler.ResetLostAddGames();
        AppEventHandler.ResetWonAddGames();
        LevelLoader.instance.level = 10;
        bool[] lostThenWon = { Shown(false), Shown(false), Shown(true), Shown(true) };
        LevelLoader.instance.level = 11;

        Assert.Equal(new[] { false, true, false, true }, lostThenWon);
        Assert.True(Shown(true));
    }

    [Fact]
    public void NoPromotionIsShownWhileAnotherAdIsShowing()
    {
        // This show is raised by hand, so Bridge logs no interstitial line for it. Any such line
        // could only come from the promotion.
        Bridge.InterstitialAdDisplayListenerDelegate("show", "main-menu");
        AdsManager.ShowPromotion("score-menu");
        Bridge.InterstitialAdDisplayListenerDelegate("hide", "main-menu");

        Assert.DoesNotContain("Heyzap: interstitial", TestScene.Output());
    }

    [Fact]
    public void TestAdsButtonHidesItselfAndOpensTheMediationTestSuite()
    {
        // SetActive(true) sends OnEnable only if the object was inactive. The assert needs the
        // button to be inactive again right after this call.
        Scene.testAdsButton.gameObject.SetActive(true);
        Assert.False(Scene.testAdsButton.gameObject.activeSelf);

        Scene.testAdsButton.OnClick();
        Assert.Contains("Heyzap: mediation test suite", TestScene.Output());
    }

    /// <summary>
    /// Only the text returned by the second Output call is searched, so the answer covers just this
    /// end of game.
    /// </summary>
    private static bool Shown(bool isVictory)
    {
        TestScene.Output();
        EventManager.OnEndGame(isVictory);
        return TestScene.Output().Contains("Heyzap: interstitial score-menu");
    }
}
