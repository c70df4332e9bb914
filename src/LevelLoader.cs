/*
 * Holds the current level number, 1 by default, behind a static instance that Awake sets.
 */
using UnityEngine;

public class LevelLoader : MonoBehaviour
{
    #region Variables
    public static LevelLoader instance;

    public int level = 1;
    #endregion

    #region LifeCycle
    private void Awake()
    {
        instance = this;
    }
    #endregion
}
