/*
 * Tests of the rules under the idle game's jobs: how GetGrowed compounds and rounds values by
 * level, how spin prices grow, and when the return panel is offered. They also check how a saved
 * field and a saved booster are read back, and when panels and slots accept a spin. Tests that
 * seed saves quit first, write PlayerPrefs, then start again.
 */
using System;
using System.Linq;
using idleemoji;
using UnityEngine;
using Xunit;

/// <summary>The rules that the idle game's jobs rest on.</summary>
public class IdleRulesTests : GameTest
{
    public IdleRulesTests() => StartIdle();

    [Theory]
    [InlineData(0.15f, false, 1, 12)]   // 11.5 rounds up
    [InlineData(0.12f, false, 1, 11)]   // 11.2 rounds down
    [InlineData(0.15f, false, 3, 16)]   // compounds on the rounded value: 12, 14, 16
    [InlineData(2f, true, 3, 16)]
    public void GetGrowedAppliesRuleEachLevelAndRounds(float factor, bool isAdd, int level, double expected)
    {
        // A single rule from level 0 applies at every level. isAdd adds the factor; otherwise the
        // value is multiplied by one plus the factor, so 10 × 1.15 gives 11.5.
        var rules = new[] { new GrowRule { afterLevel = 0, growFactor = factor, isAdd = isAdd } };
        Assert.Equal(expected, GameFieldController.instance.GetGrowed(10, rules, level));
    }

    [Fact]
    public void GetGrowedTakesLastRuleReachedAndCurrentLevelByDefault()
    {
        var rules = new[] { new GrowRule { afterLevel = 0, growFactor = 2, isAdd = true }, new GrowRule { afterLevel = 2, growFactor = 0.5f } };
        // Levels 1 and 2 add 2 and levels 3 and 4 multiply by 1.5, so the final 31.5 rounds to 32.
        Assert.Equal(32, GameFieldController.instance.GetGrowed(10, rules, 4));   // 12, 14, 21, 31.5
        Do("click AddLevel", "click AddLevel");
        // Without a level argument the field's current level, now 2, is used: 10 + 2 + 2.
        Assert.Equal(14, GameFieldController.instance.GetGrowed(10, rules));
    }

    [Fact]
    public void SpinPriceGrowsBySpinsNotLevel()
    {
        var smile = Ball("Smile");
        Assert.Equal(10, smile.spinPrice);
        smile.SpinAdd();
        smile.SpinAdd();
        Assert.Equal(13, smile.spinPrice);   // 11.4999998 rounds down, then 12.65 up
        // Upgrading levels without spinning leaves the price unchanged.
        smile.Upgrade(3);
        Assert.Equal(13, smile.spinPrice);
    }

    [Theory]
    [InlineData(10, false, true)]
    [InlineData(3, false, false)]
    [InlineData(10, true, false)]
    [InlineData(100, true, true)]
    public void ReturnPanelNeedsFiveSecondsWithoutAdOrNinetyWithOne(int secondsAway, bool wasShowingAd, bool offered)
    {
        Buy("Smile", 3);
        // An interstitial on screen at pause raises the time needed before the panel is offered.
        AdNetworksManager.instance.interstitial.isShowing = wasShowingAd;
        Do("pause");
        DataManager.instance.Save(DateTime.UtcNow.AddSeconds(-secondsAway), "datetimeLastVisited");
        Do("resume", "wait 0.1");
        Assert.Equal(offered, Shown("UI/ReturnPanel"));
    }

    [Fact]
    public void NoReturnPanelWhileTutorialRuns()
    {
        // No ball has been bought, so the tutorial is still running.
        Do("pause");
        DataManager.instance.Save(DateTime.UtcNow.AddSeconds(-100), "datetimeLastVisited");
        Do("resume", "wait 0.1");
        Assert.False(Shown("UI/ReturnPanel"));
    }

    [Fact]
    public void LoadLevelRestoresSavedHealthReadsBadHealthAsOneAndKeepsSavedTotal()
    {
        // Quit first, so the prefs written next are what the new start loads.
        Player.Quit();
        // Two saved circles: one with health 7 and one whose health text is not a number.
        PlayerPrefs.SetString("levelCirclesMap", "{\"value\":[{\"pos\":{\"x\":1,\"y\":2,\"z\":0},\"hp\":\"7\"},{\"pos\":{\"x\":-1,\"y\":0,\"z\":0},\"hp\":\"lost\"}]}");
        PlayerPrefs.SetString("level_total_hp", "{\"value\":40}");
        StartIdle();

        var circles = Circles();
        Assert.Equal(2, circles.Length);
        Assert.Equal(new[] { 1.0, 7.0 }, new[] { circles[0].healthCurrent, circles[1].healthCurrent }.OrderBy(h => h));
        // The remaining 1 + 7 = 8 out of the saved total of 40 shows as 20%.
        Assert.Equal("20%", TextOf("UI/Progress"));
    }

    [Fact]
    public void BallPanelGatesOnCreditsRequiredLevelAndFreeSpins()
    {
        Credits.Add(100);
        // At field level 0 Heart's price label shows the level it needs.
        Assert.Equal("2 lvl", TextOf("Heart/Upgrade/Price"));
        Assert.False(Interactable("Heart"));
        Do("click AddLevel", "click AddLevel");
        Assert.Equal("60", TextOf("Heart/Upgrade/Price"));
        Assert.True(Interactable("Heart"));
        Credits.Consume(50);
        // The 50 credits left are under the price of 60, so the upgrade button stays off until a
        // free spin is added.
        Assert.False(Interactable("Heart/Upgrade"));
        Ball("Heart").AddFreeSpin(1);
        Assert.Equal("Free", TextOf("Heart/Upgrade/Price"));
        Assert.True(Interactable("Heart/Upgrade"));
    }

    [Fact]
    public void BoostersAreRefusedWhileLockedAndEndOnTheClock()
    {
        var smile = Ball("Smile");
        smile.AddPower();
        Assert.False(smile.boosterPower.isActiveNow);
        // While Smile is locked, AddPower only logs a refusal.
        Assert.Contains("Can't activate booster! Locked!", Log);

        Buy("Smile");
        Player.Quit();
        // A booster end time 0.5 s ahead, stored as DateTime.ToBinary text under the ball's
        // booster key.
        PlayerPrefs.SetString("Smile_ball_boosterPower", DateTime.UtcNow.AddSeconds(0.5).ToBinary().ToString());
        StartIdle();
        Assert.Equal(6, Ball("Smile").damageCurrentBoosted);
        // A real sleep is used because the end time was set from the system clock; damage then
        // drops from 6 to 3.
        System.Threading.Thread.Sleep(600);
        Assert.Equal(3, Ball("Smile").damageCurrentBoosted);
        Do("wait 1");
        Assert.False(Shown("Smile/Bonuses"));
    }

    [Fact]
    public void SlotsRefuseSpinWithoutCreditsOrFreeSpin()
    {
        IAPController.instance.ballToWhichAddSpins = Ball("Smile");
        IAPController.instance.AddSpins();
        // With no credits and five free spins, only five of the six clicks spin.
        for (int i = 0; i < 6; i++) Do("click Spin");
        Assert.Equal((5, 5, 0), (Ball("Smile").level, Ball("Smile").spinCount, Ball("Smile").freeSpins));
    }

    [Fact]
    public void FreeSpinsSurviveRestart()
    {
        Ball("Smile").AddFreeSpin(5);
        Restart();
        Assert.Equal(5, Ball("Smile").freeSpins);
    }
}
