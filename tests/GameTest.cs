/*
 * Base class for the game's tests. Each instance points PERSISTENT_DATA_PATH at a fresh temporary
 * folder, switches the player to fixed-step time, resets it and captures console output; Dispose
 * undoes all three and deletes the folder. Helpers load the idle scene, send text commands, buy
 * balls with a credit top-up, find circles and UI objects, and map world points to tap
 * coordinates.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using idleemoji;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays in its own save folder, with the start's scene and actions and fixed-step frames;
/// what the game prints is kept in Log.
/// </summary>
public abstract class GameTest : IDisposable
{
    private readonly string _saves = Directory.CreateTempSubdirectory().FullName;
    private readonly StringWriter _log = new StringWriter();
    private readonly TextWriter _console = Console.Out;

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", _saves);
        Player.realTime = false;
        Player.Reset();
        // Output is redirected only after Reset, so anything Reset prints stays out of Log.
        Console.SetOut(_log);
    }

    public void Dispose()
    {
        Player.Reset();
        Console.SetOut(_console);
        Directory.Delete(_saves, true);
    }

    protected string Log => _log.ToString();
    /// <summary>
    /// TrimEnd drops a trailing \r, so lines written with Windows endings still match.
    /// </summary>
    protected int Count(string line) => Log.Split('\n').Count(l => l.TrimEnd() == line);

    protected static void StartIdle()
    {
        IdleScene.Load();
        Player.Frame();
    }

    protected static void Restart()
    {
        Player.Quit();
        StartIdle();
    }

    protected static void Do(params string[] actions)
    {
        foreach (var action in actions) IdleCommands.Execute(action);
    }

    protected static Currency Credits => CurrencyController.instance.credits;
    protected static BallUpgradeable Ball(string name) => Resources.LoadAll<BallUpgradeable>("EmojiBalls").Single(b => b.name == name);

    protected static void Buy(string ball, int spins = 1)
    {
        // Buy adds enough credits for every spin, then spends whatever is left, so credits are
        // back at zero when it returns.
        Credits.Add(1e6);
        Do("click " + ball);
        for (int i = 0; i < spins; i++) Do("click Spin");
        Do("click Close");
        Credits.Consume(Credits.count);
    }

    protected static Circle[] Circles() => Physics2D.OverlapCircleAll(new Vector2(0, 0), 100)
        .Where(c => c.CompareTag("Circle")).Select(c => c.GetComponent<Circle>()).ToArray();

    /// <summary>
    /// Maps world x in −2.8125..2.8125 and y in −5..5 onto a 1080×1920 screen, so the tutorial
    /// circle at (0, −3.5) is tapped at 540, 288. Invariant formatting keeps a dot as the decimal
    /// separator.
    /// </summary>
    protected static void Tap(Vector3 world) => Do(FormattableString.Invariant($"tap {(world.x + 2.8125f) / 5.625f * 1080} {(world.y + 5) / 10 * 1920}"));

    protected static GameObject Obj(string path)
    {
        var names = path.Split('/');
        var found = GameObject.Find(names[0]);
        foreach (var name in names.Skip(1))
            found = Enumerable.Range(0, found.transform.childCount).Select(found.transform.GetChild).First(t => t.gameObject.name == name).gameObject;
        return found;
    }

    protected static string TextOf(string path) => Obj(path).GetComponent<Text>().text;
    protected static bool Interactable(string path) => Obj(path).GetComponent<Button>().interactable;
    protected static bool Shown(string path) => Obj(path).activeInHierarchy;
}
