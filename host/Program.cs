// The start: what the Unity player does around the game's scripts and no more. It starts the server stand-in and
// points every request at it, creates the first scene's objects from their prefab assets in src/Resources (the
// game loader, and the game controller beside it under the loader's object, which the loader keeps across scenes)
// and runs frames at the target frame rate until the game quits, or for the seconds given as the argument.
// The player's touches and the display are typed lines: commands read from standard input (tap, call, screen, wait,
// pause, resume, quit; see README), one carried out between two frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;

static class Program
{
    /// <summary>
    /// Unscaled time before which no queued command is taken; the wait command sets it, and it
    /// starts at zero, so commands run at once.
    /// </summary>
    static float s_waitUntil;

    static void Main(string[] args)
    {
        // Parsed with the invariant culture, so "1.5" means one and a half seconds on any locale;
        // a malformed argument throws before the server starts.
        double seconds = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : double.PositiveInfinity;
        var server = new ServerStandIn.Server { contentFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content") };
        server.Start(0);
        // The port is read after Start returns, and requests go to the loopback address.
        Network.serverRedirect = "http://127.0.0.1:" + server.port;
        // Cancelling the event keeps Ctrl+C from ending the process at once, so the loop ends
        // through quitRequested and the server is still stopped.
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; Engine.Quit(); };
        var commands = new ConcurrentQueue<string>();
        // A background thread, so a ReadLine still waiting does not keep the process alive once
        // Main returns; end of input ends the thread.
        new Thread(() => { string line; while ((line = Console.ReadLine()) != null) commands.Enqueue(line); }) { IsBackground = true }.Start();

        Engine.Boot();
        var loader = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Game Loader"));
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Game Controller"), loader.transform);

        var clock = Stopwatch.StartNew();
        while (!Engine.quitRequested && clock.Elapsed.TotalSeconds < seconds)
        {
            var frameStart = clock.Elapsed;
            // At most one command is taken per frame, and none while a wait runs; an error from a
            // method run by call comes wrapped, so its inner message is printed.
            if (Time.unscaledTime >= s_waitUntil && commands.TryDequeue(out var command))
                try { Do(command.Trim().Split(new[] { ' ' }, 2)); }
                catch (Exception e) { Console.WriteLine(command + ": " + ((e as TargetInvocationException)?.InnerException ?? e).Message); }
            Engine.Step();
            // For example, at 60 frames per second a frame lasts about 16.7 ms, and a step that
            // took 5 ms leaves about 11.7 ms of sleep; an overrunning frame sleeps not at all.
            var left = TimeSpan.FromSeconds(Engine.frameDeltaTime) - (clock.Elapsed - frameStart);
            if (left > TimeSpan.Zero) Thread.Sleep(left);
        }
        // Also needed when the loop ended because the given seconds ran out.
        Engine.Quit();
        server.Stop();
    }

    static void Do(string[] c)
    {
        // Splitting into two parts keeps everything after the command word as one argument.
        string arg = c.Length > 1 ? c[1].Trim() : null;
        switch (c[0])
        {
            case "": break;
            case "tap":
                // The name matches a whole path or its last segments, so "Play" finds
                // "Canvas/Menu/Play"; the first match in traversal order wins.
                var go = Shown().FirstOrDefault(g => g.Value == arg || g.Value.EndsWith("/" + arg)).Key;
                if (go == null) { Console.WriteLine("tap: nothing active named " + arg); break; }
                var data = new PointerEventData(EventSystem.current);
                // Down, up, then click, as a real tap sends them; only handlers on the matched
                // object itself are called.
                foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
                foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
                foreach (var h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(data);
                break;
            case "call":
                var words = arg.Split(new[] { ' ' }, 2);
                // The last dot splits type from method, so a namespaced type keeps its dots;
                // without a dot, Substring throws and the main loop prints the error.
                int dot = words[0].LastIndexOf('.');
                string typeName = words[0].Substring(0, dot), methodName = words[0].Substring(dot + 1);
                var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.FullName == typeName || t.Name == typeName)
                    ?? throw new Exception("no type " + typeName);
                var target = UnityEngine.Object.FindObjectOfType(type) ?? throw new Exception("no active " + typeName);
                // Overloads are told apart only by parameter count, which is zero or one here.
                var method = type.GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == words.Length - 1)
                    ?? throw new Exception("no public " + methodName + " taking " + (words.Length - 1) + " argument(s)");
                var p = method.GetParameters().Select(x => x.ParameterType).FirstOrDefault();
                // Enums are parsed by name, anything else is converted with the invariant culture,
                // so "2.5" becomes a float.
                method.Invoke(target, p == null ? null : new[] { p.IsEnum ? Enum.Parse(p, words[1]) : Convert.ChangeType(words[1], p, CultureInfo.InvariantCulture) });
                break;
            case "screen":
                foreach (var g in Shown())
                    foreach (var b in g.Key.GetComponents<Behaviour>().Where(b => b.isActiveAndEnabled))
                    {
                        // Newlines are shown as " / " so each text stays on one output line.
                        string text = (b as Text)?.text ?? (b as TMP_Text)?.text;
                        if (text != null) Console.WriteLine(g.Value + ": " + text.Replace("\n", " / "));
                        // Buttons and toggles are listed even without text; "(off)" marks one that
                        // cannot be used.
                        if (b is Selectable s && (b is Button || b is Toggle))
                            Console.WriteLine(g.Value + (b is Toggle t ? (t.isOn ? " [on]" : " [off]") : "") + (s.IsInteractable() ? "" : " (off)"));
                    }
                break;
            // Counted in unscaled time, so a time scale does not stretch the wait.
            case "wait": s_waitUntil = Time.unscaledTime + float.Parse(arg, CultureInfo.InvariantCulture); break;
            case "pause": Engine.Pause(true); break;
            case "resume": Engine.Pause(false); break;
            case "quit": Engine.Quit(); break;
            default: Console.WriteLine("unknown command: " + c[0]); break;
        }
    }

    /// <summary>The active objects in hierarchy order, each with its path.</summary>
    static IEnumerable<KeyValuePair<GameObject, string>> Shown()
    {
        // The stack takes the last item first, so the roots are reversed to pop in their found
        // order.
        var stack = new Stack<KeyValuePair<GameObject, string>>(UnityEngine.Object.FindObjectsOfType<GameObject>()
            .Where(g => g.transform.parent == null).Reverse().Select(g => new KeyValuePair<GameObject, string>(g, g.name)));
        while (stack.Count > 0)
        {
            var top = stack.Pop();
            yield return top;
            // Children are pushed last to first so that child 0 comes out next, giving depth-first
            // order.
            for (int i = top.Key.transform.childCount - 1; i >= 0; i--)
            {
                var child = top.Key.transform.GetChild(i).gameObject;
                // An inactive child is skipped with its whole subtree, since its descendants are
                // never pushed.
                if (child.activeSelf) stack.Push(new KeyValuePair<GameObject, string>(child, top.Value + "/" + child.name));
            }
        }
    }
}
