/*
 * Lets scripts raise game-wide events without knowing their listeners. Each On method raises its
 * event with a null sender and does nothing when nobody has subscribed. The two audio methods
 * instead set the global AudioListener.pause themselves and log the change, and the tests look for
 * those log lines.
 */
using System;
using UnityEngine;

public static class EventManager
{
    #region Events
    public static event EventHandler<GameResultEventArgs> EndGame;
    public static event EventHandler InitGameCenter;
    public static event EventHandler WatchVideoCoins;
    public static event EventHandler UpdateUIHighscore;
    #endregion

    #region Public Methods
    public static void OnEndGame(bool isVictory)
    {
        // With no subscribers the event field is null, and invoking it would throw a
        // NullReferenceException.
        if (EndGame != null)
        {
            // Listeners read the result from IsVictory. Board raises this with true when a level
            // is passed.
            EndGame(null, new GameResultEventArgs(isVictory));
        }
    }

    public static void OnInitGameCenter()
    {
        if (InitGameCenter != null)
        {
            InitGameCenter(null, EventArgs.Empty);
        }
    }

    public static void OnWatchVideoCoins()
    {
        if (WatchVideoCoins != null)
        {
            WatchVideoCoins(null, EventArgs.Empty);
        }
    }

    public static void OnUpdateUIHighscore()
    {
        if (UpdateUIHighscore != null)
        {
            UpdateUIHighscore(null, EventArgs.Empty);
        }
    }

    public static void OnPauseAudioListener()
    {
        Debug.Log("Sound paused");
        AudioListener.pause = true;
    }

    public static void OnUnpauseAudioListener()
    {
        Debug.Log("Sound resumed");
        AudioListener.pause = false;
    }
    #endregion
}
