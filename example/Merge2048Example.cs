// GAEvent's example: the calls that the 2048 game's scripts make on the ad bridge, one a line.
using System;
using merge2048;
using UnityEngine;
using static merge2048.GAEvent;

public static class Merge2048Example
{
    /// <summary>
    /// Lists every action word; a wrong word or a wrong number of arguments prints this list.
    /// </summary>
    public const string Help = "actions: money N | video doubleVideo|overVideo|test | unwatched | watched | unload | load | adsoff"
        + " | end | open | pause | resume | bigad pause|resume|end|open | reset | stop | hidebanner | products | utc | wait SECONDS | state | quit";

    public static void Load() => Player.LoadScene(() =>
    {
        // All three components share the one "Game" object, added in this order.
        var game = new GameObject("Game");
        game.AddComponent<GameDataManager>();
        game.AddComponent<GameManager>();
        game.AddComponent<GAEvent>();
    });

    /// <summary>Does one action; false once the game has quit.</summary>
    public static bool Execute(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        // The ad bridge is fetched once, before the switch, and every ad action below uses it.
        var ads = GAEvent.instance;
        var name = words[0];
        switch (name)
        {
            // int.Parse throws when the word is not a whole number.
            case "money" when words.Length == 2: GameDataManager.instance.money = int.Parse(words[1]); break;
            case "video" when words.Length == 2:
                // Enum.Parse throws on a name that is not an EAdName.
                GameManager.instance.VideoType = Enum.Parse<EAdName>(words[1]);
                ads.ShowVideo();
                break;
            case "unwatched": AdManager.Instance.rewardWatched = false; break;
            case "watched": AdManager.Instance.rewardWatched = true; break;
            // The chained assignment sets both the reward and the interstitial flags at once.
            case "unload": AdManager.Instance.rewardLoaded = AdManager.Instance.interLoaded = false; break;
            case "load": AdManager.Instance.rewardLoaded = AdManager.Instance.interLoaded = true; break;
            case "adsoff": GameDataManager.instance.AD = false; break;
            // Each of the three callbacks prints which one fired, for example "end: noad".
            case "end": ads.ShowBigEndAd(Say(name, "action"), Say(name, "gaevent"), Say(name, "noad")); break;
            case "open": ads.ShowOpenAd(Say(name, "action"), Say(name, "gaevent"), Say(name, "noad")); break;
            case "pause": ads.ShowPauseAd(Say(name, "action"), Say(name, "gaevent"), Say(name, "noad")); break;
            case "resume": ads.ShowResumeAd(Say(name, "action"), Say(name, "gaevent"), Say(name, "noad")); break;
            case "bigad" when words.Length == 2: ads.ShowBigAd(Enum.Parse<EAdName>(words[1])); break;
            case "reset": ads.ResetTimer(); break;
            case "stop": ads.StopFetchAd(); break;
            case "hidebanner": ads.HideBanner(); break;
            case "products": ads.HasProductsInfo = 1; break;
            // The "u" format prints the time as universal sortable, such as 2000-01-01 00:00:00Z.
            case "utc": Console.WriteLine("utc: " + ads.GetUTC().ToString("u")); break;
            // Uses the idle game's parser, so seconds are read in invariant culture.
            case "wait" when words.Length == 2: Player.Run(IdleCommands.Number(words[1])); break;
            case "state":
                var game = GameManager.instance;
                Console.WriteLine($"money: {GameDataManager.instance.money}, ads: {GameDataManager.instance.AD}, video: {game.VideoType}, callback: {game.IsCallBack}, products info: {ads.HasProductsInfo}");
                break;
            case "quit":
                Player.Quit();
                // Returning false tells the caller to stop reading actions.
                return false;
            default: Console.WriteLine(Help); break;
        }
        return true;
    }

    /// <summary>
    /// Builds a callback that prints the ad's name and which outcome ran.
    /// </summary>
    private static Action Say(string ad, string what) => () => Console.WriteLine(ad + ": " + what);
}
