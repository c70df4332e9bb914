/*
 * Handles the map screen's rewards button by logging and then activating the popup object that the
 * scene wires in.
 */
using UnityEngine;

public class MapScene : MonoBehaviour
{
    #region Variables
    public GameObject dailyRewardsPopup;
    #endregion

    #region Public Methods
    public void DailyRewardsButtonClick()
    {
        Debug.Log("Daily rewards popup opened");
        dailyRewardsPopup.SetActive(true);
    }
    #endregion
}
