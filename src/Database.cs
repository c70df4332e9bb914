/*
 * Keeps the game's persistent values under fixed PlayerPrefs keys: scores, coins, sign-in state
 * and attempts, the leaderboard flag, sound and time played. Booleans are stored as 1 or 0. The
 * Save methods only change PlayerPrefs; SaveToDisk or quitting writes them out, so ShopManager
 * calls SaveToDisk right after adding coins. Buying is the one value held only in memory.
 */
using System;
using UnityEngine;

public static class Database
{
    #region Variables
    /// <summary>
    /// This is never written to PlayerPrefs, so it starts false on every run.
    /// </summary>
    private static bool buying;

    public static bool Buying { get { return buying; } set { buying = value; } }
    #endregion

    #region Public Methods
    public static int LoadLastScore()
    {
        return PlayerPrefs.GetInt("LastScore");
    }

    public static void SaveLastScore(int score)
    {
        PlayerPrefs.SetInt("LastScore", score);
    }

    public static int LoadHighscore()
    {
        return PlayerPrefs.GetInt("Highscore");
    }

    public static void SaveHighscore(int score)
    {
        PlayerPrefs.SetInt("Highscore", score);
    }

    public static bool LoadPlayerConnected()
    {
        // A missing key reads as 0, and any stored value other than 1 reads as false.
        return PlayerPrefs.GetInt("PlayerConnected") == 1;
    }

    public static void SavePlayerConnected(bool connected)
    {
        PlayerPrefs.SetInt("PlayerConnected", connected ? 1 : 0);
    }

    public static int LoadPlayerConnectionAttemps()
    {
        return PlayerPrefs.GetInt("PlayerConnectionAttemps");
    }

    public static void SavePlayerConnectionAttemps(int attemps)
    {
        PlayerPrefs.SetInt("PlayerConnectionAttemps", attemps);
    }

    public static bool LoadShowingLeaderboard()
    {
        return PlayerPrefs.GetInt("ShowingLeaderboard") == 1;
    }

    public static void SaveShowingLeaderboard(bool showing)
    {
        PlayerPrefs.SetInt("ShowingLeaderboard", showing ? 1 : 0);
    }

    public static int LoadCoins()
    {
        return PlayerPrefs.GetInt("Coins");
    }

    public static void SaveCoins(int coins)
    {
        PlayerPrefs.SetInt("Coins", coins);
    }

    // Sound is on unless the player turned it off.
    public static bool LoadSound()
    {
        return PlayerPrefs.GetInt("Sound", 1) == 1;
    }

    public static void UpdateTimePlaying()
    {
        // Adds the whole seconds since AppEventHandler.InitDate to the stored total. The int cast
        // drops the fraction, so 90.7 seconds adds 90.
        int seconds = (int)(DateTime.Now - AppEventHandler.InitDate).TotalSeconds;
        PlayerPrefs.SetInt("TimePlaying", PlayerPrefs.GetInt("TimePlaying") + seconds);
    }

    // First time user experience: no time played has been recorded yet.
    public static bool IsFTUE()
    {
        // The first UpdateTimePlaying call creates the key and so ends this state, even when it
        // adds 0 seconds.
        return !PlayerPrefs.HasKey("TimePlaying");
    }

    public static void SaveToDisk()
    {
        PlayerPrefs.Save();
    }
    #endregion
}
