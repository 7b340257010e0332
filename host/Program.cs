// The start: what the Unity player does around the game's scripts and no more. It starts the server stand-in and
// points every request at it, creates the first scene's objects from their prefab assets in src/Resources (the
// game loader, and the game controller beside it under the loader's object, which the loader keeps across scenes)
// and runs frames at the target frame rate until the game quits, or for the seconds given as the argument.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityStandIn;

static class Program
{
    static void Main(string[] args)
    {
        double seconds = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : double.PositiveInfinity;
        var server = new ServerStandIn.Server { contentFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content") };
        server.Start(0);
        Network.serverRedirect = "http://127.0.0.1:" + server.port;
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; Engine.Quit(); };

        Engine.Boot();
        var loader = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Game Loader"));
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Game Controller"), loader.transform);

        var clock = Stopwatch.StartNew();
        while (!Engine.quitRequested && clock.Elapsed.TotalSeconds < seconds)
        {
            var frameStart = clock.Elapsed;
            Engine.Step();
            var left = TimeSpan.FromSeconds(Engine.frameDeltaTime) - (clock.Elapsed - frameStart);
            if (left > TimeSpan.Zero) Thread.Sleep(left);
        }
        Engine.Quit();
        server.Stop();
    }
}
