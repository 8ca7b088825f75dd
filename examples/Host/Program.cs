// The start: builds the scene root and runs the frame loop at the app's frame rate until it quits.
// Lines on standard input drive the UI as a user would (see UiDriver): "help" lists the commands.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        AppScene.Build();
        var driver = new UiDriver();
        var clock = Stopwatch.StartNew();
        var last = 0.0;
        while (!EngineLoop.QuitRequested)
        {
            var now = clock.Elapsed.TotalSeconds;
            EngineLoop.Step((float)(now - last));
            last = now;
            driver.Poll();
            var frame = 1.0 / Math.Max(1, Application.targetFrameRate);
            var wait = frame - (clock.Elapsed.TotalSeconds - now);
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        }
    }
}
