/*
 * Checks what the shared scene's start-up run did: products registered in pack order, then the
 * printed sign-in, closed ad and daily reward popup.
 */
using System.Linq;
using AlleTro;
using Xunit;

public class StartUpTests
{
    [Fact]
    public void StartUpRegistersProductsSignsInShowsTheStaticAdAndTheDailyReward()
    {
        string startUp = TestScene.startUp;

        Assert.Equal(AppEventHandlerData.Instance.coinPacks.Select(pack => pack.productIdAndroid), Bridge.products);
        Assert.Contains("Game services: player signed in", startUp);
        Assert.Contains("AdMob: ad closed", startUp);
        Assert.Contains("Daily rewards popup opened", startUp);
    }
}
