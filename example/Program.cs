// The start: plays Unity's part. With no argument it plays the idle game; with "merge2048" it runs
// GAEvent's example. Actions come from standard input, one a line; frames run in real time.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        var isMerge = args.Length > 0 && args[0] == "merge2048";
        Func<string, bool> execute = isMerge ? Merge2048Example.Execute : IdleCommands.Execute;
        Console.WriteLine(isMerge ? Merge2048Example.Help : IdleCommands.Help);
        if (isMerge) Merge2048Example.Load();
        else IdleScene.Load();

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (var line = Console.ReadLine(); line != null; line = Console.ReadLine()) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        // Actions that are already waiting run in the same frame; a frame passes between batches.
        Player.realTime = true;
        Player.Frame();
        while (true)
        {
            while (lines.TryTake(out var line))
                if (!execute(line)) return;
            if (lines.IsCompleted)
            {
                execute("quit");
                return;
            }
            Player.Frame();
        }
    }
}
