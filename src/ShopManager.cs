/*
 * Credits a bought coin pack. It adds the coins to the saved balance, writes PlayerPrefs to disk
 * at once, and leaves a breadcrumb naming the pack and the amount.
 */
using Reports;
using UnityEngine;

public class ShopManager : MonoBehaviour
{
    #region Variables
    public static ShopManager instance;
    #endregion

    #region LifeCycle
    private void Awake()
    {
        instance = this;
    }
    #endregion

    #region Public Methods
    public void CompleteCoinsPurchase(int coins, int pack)
    {
        Database.SaveCoins(Database.LoadCoins() + coins);
        Database.SaveToDisk();
        BreadCrumbsReport.Log(string.Format("SHOP - Pack {0} bought: {1} coins", pack, coins));
    }
    #endregion
}
