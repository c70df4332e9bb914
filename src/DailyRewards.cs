/*
 * Works out which daily reward the player may collect, from the date and number of the last one
 * kept in PlayerPrefs. Other scripts reach it through the static instance that Awake sets.
 */
using System;
using UnityEngine;

public class DailyRewards : MonoBehaviour
{
    #region Variables
    public static DailyRewards instance;

    public int availableReward;
    #endregion

    #region LifeCycle
    private void Awake()
    {
        instance = this;
    }
    #endregion

    #region Public Methods
    // 0 when today's reward was collected, the next one when yesterday's was, else the first one.
    public void CheckRewards()
    {
        string lastRewardDate = PlayerPrefs.GetString("LastRewardDate");
        // Both sides are local dates formatted as year-month-day strings. If reward 3 was
        // collected yesterday, reward 4 is available. A saved date that is missing or older than
        // yesterday falls to the last branch and gives 1.
        if (lastRewardDate == DateTime.Today.ToString("yyyy-MM-dd"))
        {
            availableReward = 0;
        }
        else if (lastRewardDate == DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"))
        {
            availableReward = PlayerPrefs.GetInt("LastReward") + 1;
        }
        else
        {
            availableReward = 1;
        }
    }
    #endregion
}
