using System;
using System.IO;
using UnityEngine;

public class Configure : MonoBehaviour
{
    #region Variables
    public static Configure instance;
    public static string game_data = "game_data";

    public int lives = 5;
    #endregion

    #region LifeCycle
    private void Awake()
    {
        instance = this;
    }
    #endregion

    #region Public Methods
    // Writes the player's lives and the time they were saved to the game data file.
    public void SaveLifeInfo()
    {
        File.WriteAllText(Application.persistentDataPath + "/" + game_data, lives + "\n" + DateTime.Now.ToString("o"));
    }
    #endregion
}
