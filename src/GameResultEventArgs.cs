/*
 * Event data for EventManager.EndGame that tells whether the game was won. The flag is set once in
 * the constructor and read-only afterwards.
 */
using System;

public class GameResultEventArgs : EventArgs
{
    #region Variables
    private bool isVictory;

    public bool IsVictory { get { return isVictory; } }
    #endregion

    public GameResultEventArgs(bool isVictory)
    {
        this.isVictory = isVictory;
    }
}
