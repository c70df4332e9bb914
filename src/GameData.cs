/*
 * Unlocks game-service achievements for a score. Each threshold in
 * AppEventHandlerData.Instance.AchievementPoints that the score reaches unlocks the achievement at
 * the same index in Achievements.
 */
using AlleTro;
using UnityEngine;

public class GameData : MonoBehaviour
{
    #region Variables
    public static GameData instance;
    #endregion

    #region LifeCycle
    private void Awake()
    {
        instance = this;
    }
    #endregion

    #region Public Methods
    public void UpdateAchievements(int score)
    {
        for (int i = 0; i < AppEventHandlerData.Instance.AchievementPoints.Length; i++)
        {
            // With thresholds of 100 and 500, a score of 300 unlocks only the first. Every call
            // unlocks all the reached ones again.
            if (score >= AppEventHandlerData.Instance.AchievementPoints[i])
            {
                Bridge.UnlockAchievement(AppEventHandlerData.Instance.Achievements[i]);
            }
        }
    }
    #endregion
}
