/*
 * Tests of GAEvent and the 2048 example's ad and reward flow, driven by Merge2048Example's own
 * text commands instead of the idle ones. The constructor loads the example, sets money to 50 and
 * waits one short step before each test.
 */
using merge2048;
using Xunit;

/// <summary>GAEvent's jobs, through the example's actions.</summary>
public class Merge2048Tests : GameTest
{
    public Merge2048Tests()
    {
        Merge2048Example.Load();
        Do("money 50", "wait 0.02");
    }

    /// <summary>
    /// new hides the base Do, so calls in this class reach the example's command set.
    /// </summary>
    private static new void Do(params string[] actions)
    {
        foreach (var action in actions) Merge2048Example.Execute(action);
    }

    private static int Money => GameDataManager.instance.money;

    [Fact]
    public void RewardedVideoIsRoutedByTypeAndFailureGrantsNothing()
    {
        // A rewarded video of type doubleVideo or overVideo doubles money: 50 → 100 → 200.
        Do("video doubleVideo");
        Assert.Equal(100, Money);
        Do("video overVideo");
        Assert.Equal(200, Money);
        // An unknown type only logs the end; VideoType stays unknow and IsCallBack reads 2.
        Do("video test");
        Assert.Equal(1, Count("reward video end: True"));
        Assert.Equal((GAEvent.EAdName.unknow, 2), (GameManager.instance.VideoType, GameManager.instance.IsCallBack));

        // After unwatched, no reward is paid and one failed end is logged.
        Do("unwatched", "video doubleVideo", "video overVideo", "video test");
        Assert.Equal(200, Money);
        Assert.Equal(1, Count("reward video end: False"));

        // A watched but unloaded video pays nothing, yet its type is still recorded.
        Do("watched", "unload", "video doubleVideo");
        Assert.Equal(200, Money);
        Assert.Equal(GAEvent.EAdName.doubleVideo, GameManager.instance.VideoType);
    }

    [Fact]
    public void EndAndOpenAdsRunAtOnceWhenLoaded()
    {
        Do("end");
        // The gaevent line comes before the action line, and \r is stripped for Windows endings.
        Assert.Equal("end: gaevent\nend: action\n", Log.Replace("\r", ""));
        Do("open");
        Assert.Equal(1, Count("open: action"));
    }

    [Fact]
    public void PauseAndResumeAdsWaitOutTheirSpacingSinceResetTimer()
    {
        // After reset the pause ad waits 20 seconds: nothing by 19, both lines by 20.1.
        Do("bigad pause", "reset", "pause", "wait 19");
        Assert.Equal(1, Count("big video end: True"));
        Assert.Equal(0, Count("pause: gaevent"));
        Do("wait 1.1");
        Assert.Equal((1, 1), (Count("pause: gaevent"), Count("pause: action")));

        // The resume ad waits 15 seconds.
        Do("bigad resume", "reset", "resume", "wait 14");
        Assert.Equal(0, Count("resume: action"));
        Do("wait 1.1");
        Assert.Equal(1, Count("resume: action"));
    }

    [Fact]
    public void WithAdsOffOnlyNoadRuns()
    {
        Do("adsoff", "end", "wait 0.1");
        Assert.Equal("end: noad\n", Log.Replace("\r", ""));
    }

    [Fact]
    public void UnloadedAdIsRetriedUntilLoadedOrStopped()
    {
        // While unloaded, the event is logged but its action waits, and it runs within 0.1 s of
        // loading.
        Do("unload", "end", "wait 1");
        Assert.Equal((1, 0), (Count("end: gaevent"), Count("end: action")));
        Do("load", "wait 0.1");
        Assert.Equal(1, Count("end: action"));

        // stop ends the retrying, so loading later never runs the open action.
        Do("unload", "open", "wait 0.5", "stop", "load", "wait 1");
        Assert.Equal(0, Count("open: action"));
    }

    [Fact]
    public void BannerHidesUtcIsNowAndProductsFlagLastsOneFrame()
    {
        Do("hidebanner");
        Assert.Equal(1, Count("[ads] banner hidden"));
        Assert.InRange((GAEvent.instance.GetUTC() - System.DateTime.UtcNow).TotalSeconds, -1, 1);
        Do("products");
        // The products flag is set for one step and cleared by the next wait.
        Assert.Equal(1, GAEvent.instance.HasProductsInfo);
        Do("wait 0.02");
        Assert.Equal(0, GAEvent.instance.HasProductsInfo);
    }
}
