// The player's actions on the idle game, one a line, as the start reads them.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turns one typed line into one player action on the running game; a wrong word or a wrong number
/// of words prints Help instead.
/// </summary>
public static class IdleCommands
{
    public const string Help = "actions: click NAME | hold NAME SECONDS | tap X Y | wait SECONDS | show | pause | resume | quit";

    /// <summary>Does one action; false once the game has quit.</summary>
    public static bool Execute(string line)
    {
        // Runs of spaces are dropped, so a blank or all-space line does nothing and keeps the game
        // going.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        switch (words[0])
        {
            case "click" when words.Length == 2:
                // On returns null when no object has that name, and the null-conditional calls
                // then skip the click quietly.
                On(words[1])?.GetComponent<Button>()?.Click();
                break;
            case "hold" when words.Length == 3:
                var pressed = On(words[1]);
                // A hold presses, lets the game run for the given seconds, and then releases the
                // same object.
                pressed?.SendMessage("OnPointerDown");
                Player.Run(Number(words[2]));
                pressed?.SendMessage("OnPointerUp");
                break;
            case "tap" when words.Length == 3:
                Input.Tap(new Vector3(Number(words[1]), Number(words[2]), 0));
                Player.Frame();
                break;
            case "wait" when words.Length == 2:
                Player.Run(Number(words[1]));
                break;
            case "show":
                Console.Write(Player.ScreenText());
                break;
            case "pause":
            case "resume":
                // One case serves both words: "pause" passes true, "resume" passes false.
                Player.Pause(words[0] == "pause");
                break;
            case "quit":
                Player.Quit();
                return false;
            default:
                Console.WriteLine(Help);
                break;
        }
        return true;
    }

    /// <summary>
    /// Invariant culture makes "1.5" read the same on every machine; a word that is not a number
    /// throws.
    /// </summary>
    public static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    private static GameObject On(string name)
    {
        // Prints a notice when the name is not found, then returns null to the caller.
        var found = GameObject.Find(name);
        if (found == null) Console.WriteLine("nothing named " + name + " on the screen");
        return found;
    }
}
