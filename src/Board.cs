/*
 * Holds one level's star count and four target counters. Once all the counters are zero, the first
 * Update raises the end of the game as a win, and it does so only once.
 */
using UnityEngine;

public class Board : MonoBehaviour
{
    #region Variables
    public int star;
    public int target1Left;
    public int target2Left;
    public int target3Left;
    public int target4Left;
    private bool levelPassed;
    #endregion

    #region LifeCycle
    // The level is passed once all four targets are reached.
    void Update()
    {
        if (!levelPassed && target1Left == 0 && target2Left == 0 && target3Left == 0 && target4Left == 0)
        {
            // This is set before the event is raised because later frames still see zero counters;
            // without it, every frame would end the game again.
            levelPassed = true;
            EventManager.OnEndGame(true);
        }
    }
    #endregion
}
