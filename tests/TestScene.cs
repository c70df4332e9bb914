using System;
using System.IO;
using AlleTro;
using UnityEngine;
using Xunit;

// The scripts' singletons live for the whole test process, so the tests share one scene and run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The start program's scene, built once with its start-up run; what the game prints is kept to be read.
public static class TestScene
{
    public static readonly string startUp;
    private static readonly StringWriter output = new StringWriter();

    static TestScene()
    {
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        foreach (AppEventHandlerData.ProductData pack in AppEventHandlerData.Instance.coinPacks)
        {
            Bridge.localizedPrices[pack.productIdAndroid] = pack.coinsAmount / 100 + ",99 €";
        }
        Console.SetOut(output);
        Scene.Build();
        Frames(3);
        startUp = Output();
    }

    public static void Frames(float seconds)
    {
        for (float time = 0; time < seconds; time += PlayerLoop.frameTime)
        {
            PlayerLoop.Frame();
        }
    }

    // What was printed since the last call.
    public static string Output()
    {
        string text = output.ToString();
        output.GetStringBuilder().Clear();
        return text;
    }
}
