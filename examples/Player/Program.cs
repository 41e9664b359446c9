// The start: builds the scene (FarmScene; `-- IAPTest`: the IAPTest screen in its place), runs the frame loop in real time and reads commands, one a line,
// from standard input (see PlayerCommands).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "IAPTest") FarmScene.BuildIAPTest();
        else FarmScene.Build();
        var commands = new PlayerCommands(Console.Out, true);
        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.Add("quit");
        }) { IsBackground = true };
        reader.Start();
        var clock = Stopwatch.StartNew();
        double last = 0;
        while (true)
        {
            if (lines.TryTake(out string line, 20))
            {
                if (!commands.Execute(line)) return 0;
                last = clock.Elapsed.TotalSeconds;
                continue;
            }
            double now = clock.Elapsed.TotalSeconds;
            EngineHost.Step((float)(now - last));
            last = now;
        }
    }
}
