/*
 * Tests of the idle game's player-facing jobs. Each test starts from a freshly loaded idle scene
 * and drives it with the click, hold, tap and wait commands a player would trigger. It then checks
 * circle health, currencies, UI texts and the ad and stats lines the game prints. Many tests use
 * Buy, which leaves credits at zero, so any credits a test needs are added after it.
 */
using System;
using System.Linq;
using idleemoji;
using UnityEngine;
using Xunit;

/// <summary>One test a job of the idle game, played from the start's scene.</summary>
public class IdleJobsTests : GameTest
{
    public IdleJobsTests() => StartIdle();

    [Fact]
    public void FirstStartGivesTutorialCircleFieldPanelsAndBanner()
    {
        var circles = Circles();
        // Only a range of circle counts is checked, while the tutorial circle is expected at one
        // fixed position.
        Assert.InRange(circles.Length, 14, 16);
        Assert.Contains(circles, c => c.transform.position == new Vector3(0, -3.5f, 0));
        Assert.All(new[] { "Smile", "Heart", "Star", "Crown" }, ball => Assert.Equal(ball, TextOf(ball + "/Ball")));
        Assert.Equal("Power: 5", TextOf("UI/TouchPanel/TouchDamage"));
        Assert.Equal(1, Count("[ads] banner shown"));
    }

    [Fact]
    public void BoughtBallBreaksCirclesAndClearedFieldStartsNextLevel()
    {
        Buy("Smile");
        Do("wait 10");
        Assert.True(CurrencyController.instance.income.count > 0);
        Assert.NotEqual("100%", TextOf("UI/Progress"));

        // Up to 50 rounds of tapping every circle. The inner Where is evaluated circle by circle,
        // so tapping stops as soon as the level label changes.
        for (int i = 0; i < 50 && TextOf("UI/Level") == "Level 0"; i++)
            foreach (var circle in Circles().Where(c => TextOf("UI/Level") == "Level 0")) Tap(circle.transform.position);

        Assert.Equal("Level 1", TextOf("UI/Level"));
        Assert.InRange(Circles().Length, 13, 15);
        Assert.Equal(12, Circles().Max(c => c.healthCurrent));
    }

    [Fact]
    public void TapHitsCircleForTapPower()
    {
        var tutorialCircle = Circles().Single(c => c.transform.position == new Vector3(0, -3.5f, 0));
        Tap(tutorialCircle.transform.position);
        Assert.Equal(5, tutorialCircle.healthCurrent);
        // Tap damage is counted as income, so one tap of power 5 shows 5.
        Assert.Equal("5", TextOf("UI/Income"));
    }

    [Fact]
    public void CollectMovesIncomeAndEveryThirdAsksForInterstitial()
    {
        CurrencyController.instance.income.Add(40);
        Do("click Collect");
        Assert.Equal(40, Credits.count);
        Assert.Equal("0", TextOf("UI/Income"));
        Do("click Collect");
        Assert.Equal(0, Count("[ads] interstitial shown"));
        // Collects 1 and 2 show no interstitial, while collects 3 and 6 each show one, giving 2
        // after six.
        Do("click Collect", "click Collect", "click Collect", "click Collect");
        Assert.Equal(2, Count("[ads] interstitial shown"));
    }

    [Fact]
    public void SpinBuysAndUpgradesBallAndFirstPurchaseCountsUnlock()
    {
        Assert.False(Interactable("Smile"));
        Credits.Add(25);
        Do("click Smile");
        // With 25 credits the first spin costs 10 and leaves 15, and the price then rises to 11.
        Assert.Equal("10", TextOf("SlotsPanel/SlotPrice"));
        Do("click Spin");

        var smile = Ball("Smile");
        Assert.Equal((1, 1, 15.0), (smile.level, smile.spinCount, Credits.count));
        Assert.Equal("lvl 1", TextOf("Smile/Level"));
        Assert.Equal("11", TextOf("SlotsPanel/SlotPrice"));
        Assert.Contains("[stats] submit 1 (True)", Log);
        // The second spin costs 11 and leaves 4, which is below the next price, so the third spin
        // is refused and the level stays 2.
        Do("click Spin", "click Spin");
        Assert.Equal((2, 4.0), (smile.level, Credits.count));
        // Only the first purchase is counted as an unlock.
        Assert.Equal(1, GameFieldController.instance.unlocksCount);
    }

    [Fact]
    public void HoldingPanelRepeatsUpgrade()
    {
        // Before the ball is bought, holding either panel opens nothing.
        Do("hold Smile 1", "hold TouchPanel 1");
        Assert.False(Shown("Slots/SlotsPanel"));
        Assert.Equal(0, Count("UNLOCK Smile"));

        Buy("Smile");
        // The extra 100 credits let the held panel open the slots.
        Credits.Add(100);
        Do("hold Smile 1");
        Assert.True(Shown("Slots/SlotsPanel"));
        Assert.Equal(1, Count("UNLOCK Smile"));
    }

    [Fact]
    public void TapPowerUpgradesThroughSlotsOnceTutorialIsDone()
    {
        Credits.Add(100);
        // The touch panel stays closed while the tutorial runs; three spins of Smile end it.
        Do("click TouchPanel");
        Assert.False(Shown("Slots/SlotsPanel"));

        Buy("Smile", 3);
        Credits.Add(100);
        Do("click TouchPanel", "click Spin");
        // Touch level 1 is shown as lvl 2, and tap power rises from 5 to 6.
        Assert.Equal(1, InputController.instance.touchStats.level);
        Assert.Equal("lvl 2", TextOf("UI/TouchPanel/TouchLevel"));
        Assert.Equal("Power: 6", TextOf("UI/TouchPanel/TouchDamage"));
    }

    [Fact]
    public void SlotPrizeSwitchesBoosterOnWithCountdown()
    {
        // A fixed seed makes the slot outcomes repeatable. The loop spins until any of the three
        // boosters turns on, with a cap of 200.
        UnityEngine.Random.InitState(7);
        Buy("Smile", 3);
        var smile = Ball("Smile");
        Credits.Add(1e9);
        Do("click Smile");
        for (int i = 0; i < 200 && !(smile.boosterSpeed.isActiveNow || smile.boosterSize.isActiveNow || smile.boosterPower.isActiveNow); i++)
            Do("click Spin");
        // The short wait lets the panel show the booster before it is read.
        Do("wait 0.1");

        Assert.True(Shown("Smile/Bonuses"));
        var booster = new[] { (smile.boosterSpeed, "Speed"), (smile.boosterSize, "Size"), (smile.boosterPower, "Power") }.Single(b => b.Item1.isActiveNow);
        Assert.True(Shown("Smile/Bonuses/" + booster.Item2 + "Icon"));
        // A booster won in the slots doubles its stat and shows a 60 second countdown.
        Assert.Equal("60", TextOf("Smile/Bonuses/" + booster.Item2 + "Icon/" + booster.Item2 + "Time"));
        Assert.Equal(2, booster.Item1.currentMultiplier);

        // The same is checked for the touch booster through its own slots panel.
        Do("click Close", "click TouchPanel");
        var touchBooster = BallsController.instance.touchBooster;
        for (int i = 0; i < 200 && !touchBooster.isActiveNow; i++)
            Do("click Spin");
        Do("wait 0.1");
        Assert.Equal("60", TextOf("UI/TouchPanel/TouchBooster"));
    }

    [Fact]
    public void TutorialLeadsFirstBallUntilThreeSpins()
    {
        Assert.Equal("Tap to unlock", TextOf("Smile/Upgrade/Price"));
        Assert.True(Shown("UI/HelperHand"));
        Buy("Smile");
        Assert.Equal("Tap to upgrade", TextOf("Smile/Upgrade/Price"));
        Assert.True(Shown("UI/Tutorial"));
        // Two more spins make three in all, which ends the tutorial; the label then shows the
        // price of the next spin, 15.
        Buy("Smile", 2);
        Do("wait 0.1");
        Assert.Equal("15", TextOf("Smile/Upgrade/Price"));
        Assert.False(Shown("UI/HelperHand"));
        Assert.False(Shown("UI/Tutorial"));
    }

    [Fact]
    public void QuitAndRestartKeepsTheGame()
    {
        Buy("Smile", 2);
        Do("click AddLevel");
        foreach (var circle in Circles().Take(3)) Tap(circle.transform.position);
        Ball("Smile").AddPower();
        Credits.Add(33);
        CurrencyController.instance.gems.Add(4);
        // Snapshot of every circle's health by position, to compare after the restart.
        var field = Circles().ToDictionary(c => c.transform.position, c => c.healthCurrent);
        var income = CurrencyController.instance.income.count;

        // Quit, then the scene is loaded again from the same save folder.
        Restart();

        var smile = Ball("Smile");
        Assert.Equal((2, 2), (smile.level, smile.spinCount));
        // The power booster started before quitting is still on after the restart.
        Assert.True(smile.boosterPower.isActiveNow);
        Assert.Equal("Level 1", TextOf("UI/Level"));
        // The ball plays from the first frame, so it may have hit one circle already.
        var restored = Circles().ToDictionary(c => c.transform.position, c => c.healthCurrent);
        Assert.Subset(field.Keys.ToHashSet(), restored.Keys.ToHashSet());
        // A circle counts as changed when it is missing or has other health, and up to one may
        // differ.
        Assert.InRange(field.Count(c => !restored.TryGetValue(c.Key, out var health) || health != c.Value), 0, 1);
        Assert.Equal((33.0, 4.0), (Credits.count, CurrencyController.instance.gems.count));
        // Income may grow by at most one boosted hit.
        Assert.InRange(CurrencyController.instance.income.count, income, income + smile.damageCurrentBoosted);
    }

    [Fact]
    public void ReturnAfterTimeAwayOffersEarnings()
    {
        Buy("Smile", 3);
        Do("pause");
        // Written while paused, this last-visit time makes the game see 100 seconds away on
        // resume.
        DataManager.instance.Save(DateTime.UtcNow.AddSeconds(-100), "datetimeLastVisited");
        Do("resume", "wait 0.1");

        var dps = BallsController.instance.dpsTotal;
        // Expected coins are 100 seconds of dps, truncated; the range allows one more second for
        // the wait after resume.
        var earned = Math.Truncate(100 * dps);
        Assert.InRange(double.Parse(TextOf("UI/ReturnPanel/ReturnCoins")), earned, earned + dps);
        Do("click ReturnCollect");
        Assert.InRange(Credits.count, earned, earned + dps);
        Assert.False(Shown("UI/ReturnPanel"));
    }

    [Fact]
    public void TimeWarpAddsAnHourOfEarnings()
    {
        Buy("Smile", 2);
        Do("click TimeWarp");
        // Time warp credits 3600 seconds of the current dps, truncated.
        Assert.Equal(Math.Truncate(3600 * BallsController.instance.dpsTotal), Credits.count);
    }

    [Fact]
    public void PrestigeBallResetsTheRun()
    {
        Buy("Smile", 3);
        Buy("TouchPanel");
        for (int i = 0; i < 8; i++) Do("click AddLevel");
        // Buy leaves credits at zero, so these 5000 pay for the Crown spin.
        Credits.Add(5000);
        CurrencyController.instance.income.Add(70);
        Do("click Crown", "click Spin");
        // The Crown spin empties credits and income at once, and the reset of balls and field is
        // checked after the waits.
        Assert.Equal((0.0, 0.0), (Credits.count, CurrencyController.instance.income.count));
        Do("wait 0.3");
        Assert.False(Shown("Slots/SlotsPanel"));

        Do("wait 5");
        // Crown stays at level 1 while Smile and tap power go back to 0, and the field restarts at
        // level 1 with 12 health on every circle.
        Assert.Equal((0, 0, 1), (Ball("Smile").level, InputController.instance.touchStats.level, Ball("Crown").level));
        Assert.Equal("Level 1", TextOf("UI/Level"));
        Assert.InRange(Circles().Length, 13, 15);
        Assert.All(Circles(), c => Assert.Equal(12, c.healthCurrent));
    }

    [Fact]
    public void AddLevelSkipsToFreshField()
    {
        Do("click AddLevel", "click AddLevel");
        Assert.Equal("Level 2", TextOf("UI/Level"));
        Assert.InRange(Circles().Length, 13, 15);
        // Each AddLevel moves up one level, and level 2 circles have 14 health.
        Assert.All(Circles(), c => Assert.Equal(14, c.healthCurrent));
    }

    [Fact]
    public void PurchasesAddSpinsRemoveAdsAndBuyGems()
    {
        var smile = Ball("Smile");
        IAPController.instance.ballToWhichAddSpins = smile;
        // AddSpins gives five free spins to the chosen ball; a spin uses one and needs no credits.
        IAPController.instance.AddSpins();
        Assert.Equal(5, smile.freeSpins);
        Assert.Equal("Free", TextOf("SlotsPanel/SlotPrice"));
        Do("click Spin");
        Assert.Equal((4, 1), (smile.freeSpins, smile.level));

        IAPController.instance.RemoveAds();
        // Three collects would show an interstitial on the third, but after RemoveAds none is
        // shown.
        Do("click Collect", "click Collect", "click Collect");
        Assert.Equal(0, Count("[ads] interstitial shown"));

        IAPController.instance.BuyCurrency(50);
        Assert.Equal("50", TextOf("UI/Gems"));
    }

    [Fact]
    public void BallQueriesFollowDamageOrderAndLevels()
    {
        var balls = BallsController.instance;
        Assert.Equal(new[] { "Smile", "Heart", "Star", "Crown" }, Enumerable.Range(0, 4).Select(i => balls.GetBall(i).name));
        // Indexes outside 0..3 give null instead of throwing.
        Assert.Null(balls.GetBall(-1));
        Assert.Null(balls.GetBall(4));
        // Nothing is unlocked at the start, and the last unlocked id then reads 0.
        Assert.Equal((0, 0, 0.0), (balls.GetTotalUnlockedBalls(), balls.GetBallIdLastUnlocked(), balls.dpsTotal));

        Do("click AddLevel", "click AddLevel");
        // Heart needs field level 2, hence the two AddLevels.
        Buy("Heart");
        Assert.Equal(1, balls.GetBallId(Ball("Heart")));
        // Smile is still the first locked ball even though Heart, later in order, is unlocked.
        Assert.Equal("Smile", balls.GetFirstLocked().name);
        Assert.Equal((1, 1), (balls.GetTotalUnlockedBalls(), balls.GetBallIdLastUnlocked()));
        Assert.Equal(1.35 * 12 * 0.7, balls.dpsTotal, 3);
    }
}
