/*
 * Runs the game as a console program. It builds the scene's objects, then runs frames at about 30
 * per second while a background thread turns standard input into player actions. The main loop
 * takes at most one queued line per frame, before that frame runs. The loop ends at end of input,
 * or when Application.Quit clears isPlaying; PlayerLoop.Quit then sends OnApplicationQuit and
 * saves PlayerPrefs.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using AlleTro;
using UnityEngine;
using UnityEngine.UI;

// The first scene: the scripts' objects, named as the scripts find them.
public static class Scene
{
    public static UITestAds testAdsButton;
    public static UITestPassLevel testPassLevelButton;

    public static void Build()
    {
        // Each AddComponent runs Awake at once, so every script that sets its static instance in
        // Awake can be reached from then on. The order of these lines is also the order in which
        // Start and Update run each frame.
        new GameObject("AppEventHandler").AddComponent<AppEventHandler>();
        new GameObject("AdsManager").AddComponent<AdsManager>();
        new GameObject("DailyRewards").AddComponent<DailyRewards>();
        new GameObject("Configure").AddComponent<Configure>();
        new GameObject("GameData").AddComponent<GameData>();
        new GameObject("ShopManager").AddComponent<ShopManager>();
        new GameObject("LevelLoader").AddComponent<LevelLoader>();

        GameObject dailyRewardsPopup = new GameObject("DailyRewardsPopup");
        // The popup is deactivated before MapScene gets it, so it stays hidden and GameObject.Find
        // skips it until the rewards button activates it.
        dailyRewardsPopup.SetActive(false);
        new GameObject("MapScene").AddComponent<MapScene>().dailyRewardsPopup = dailyRewardsPopup;

        Board board = new GameObject("Board").AddComponent<Board>();
        // If these counts were not set they would stay 0, and the first frame's Board.Update would
        // end the game as a win.
        board.star = 3;
        board.target1Left = 10;
        board.target2Left = 8;
        board.target3Left = 5;
        board.target4Left = 2;

        GameObject viewport = new GameObject("Viewport");
        viewport.AddComponent<RectTransform>();
        viewport.AddComponent<UIScrollViewport>();
        GameObject content = new GameObject("Content");
        content.AddComponent<RectTransform>();
        UIScrollContent scrollContent = content.AddComponent<UIScrollContent>();
        // Makes two 720 by 600 images. Each gets its RectTransform before its RawImage, because
        // RawImage.rectTransform finds it through GetComponent.
        for (int i = 1; i <= 2; i++)
        {
            GameObject image = new GameObject("Image" + i);
            image.AddComponent<RectTransform>().sizeDelta = new Vector2(720, 600);
            scrollContent.images.Add(image.AddComponent<RawImage>());
        }

        // Kept in static fields so tests can reach the buttons. The pass-level button is given the
        // board built above.
        testAdsButton = new GameObject("UITestAds").AddComponent<UITestAds>();
        testPassLevelButton = new GameObject("UITestPassLevel").AddComponent<UITestPassLevel>();
        testPassLevelButton.board = board;
    }
}

// Does the player's part: each line typed is a key passed to the next frame, or, while a dialog is open,
// the label of the button pressed.
public static class Program
{
    public static void Main(string[] args)
    {
        // An optional first argument replaces the folder that holds PlayerPrefs.json and the game
        // data file; the ad-unit test uses it to run in a fresh temp folder.
        if (args.Length > 0)
        {
            Application.persistentDataPath = args[0];
        }
        Scene.Build();

        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        // Console.ReadLine blocks, so it runs on a background thread that does not keep the
        // process alive. The null returned at end of input is queued too, and it ends the thread.
        new Thread(() =>
        {
            string line;
            do
            {
                line = Console.ReadLine();
                lines.Enqueue(line);
            }
            while (line != null);
        }) { IsBackground = true }.Start();

        while (Application.isPlaying)
        {
            string line;
            // At most one line is taken per frame, so lines typed together are handled on
            // successive frames.
            if (lines.TryDequeue(out line))
            {
                // The null queued at end of input stops the loop, but PlayerLoop.Quit still runs
                // below.
                if (line == null)
                {
                    break;
                }
                Play(line.Trim());
            }
            PlayerLoop.Frame();
            // A frameTime of 1/30 of a second gives 33 ms after the int cast. The time the frame
            // itself took is not subtracted.
            Thread.Sleep((int)(PlayerLoop.frameTime * 1000));
        }
        PlayerLoop.Quit();
    }

    private static void Play(string line)
    {
        KeyCode key;
        // An open dialog takes the line as its answer, even if it names a key. Answer clears
        // Dialog.open, so the next line is treated as a key again.
        if (Dialog.open != null)
        {
            Dialog.open.Answer(line);
        }
        else if (Enum.TryParse(line, out key))
        {
            // The key lasts only for the next PlayerLoop.Frame, which clears it at the end.
            // TryParse is case-sensitive here and also accepts a number, so "0" gives Escape.
            Input.keyUp = key;
        }
        else
        {
            Debug.Log("Unknown key: " + line);
        }
    }
}
