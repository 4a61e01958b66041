// The start program: plays the host game's part through the stand-ins in stubs/. It starts the host
// in the current directory, adds MiraTra as a session plugin, loads the scene file named by the first
// argument (or the empty scene), then reads one line of standard input for each thing the page or the
// user does, and prints each thing the plugin does that the user or the page would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;

static class Program
{
    static int pageSeen, shownSeen, openedSeen;

    static void Main(string[] args)
    {
        var host = SuperController.Boot();
        var plugins = new List<MiraTra.MiraTra> { host.AddPlugin<MiraTra.MiraTra>() };
        host.LoadScene(args.Length > 0 ? args[0] : null);
        Frames.Settle();
        Print();
        var id = 0;
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            var words = line.Trim().Split(new[] { ' ' }, 2);
            var rest = words.Length > 1 ? words[1] : "";
            var canvas = host.canvases.LastOrDefault();
            switch (words[0])
            {
                case "": continue;
                case "click": SuperController.Click(canvas); break;
                case "enter": SuperController.Point(canvas, true); break;
                case "exit": SuperController.Point(canvas, false); break;
                case "add": plugins.Add(host.AddPlugin<MiraTra.MiraTra>()); break;
                case "remove": UnityEngine.Object.Destroy(plugins.Last().gameObject); plugins.RemoveAt(plugins.Count - 1); break;
                case "load": host.LoadScene(rest); break;
                case "look": Look(host); break;
                case "move":
                    var m = rest.Split(' ');
                    var at = m.Skip(2).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    host.GetAtomByUid(m[0]).GetStorableByID(m[1]).transform.position = new Vector3(at[0], at[1], at[2]);
                    break;
                case "wait":
                    for (var ms = 0; ms < int.Parse(rest); ms += (int)(Frames.Length * 1000))
                    {
                        Frames.Run();
                        Thread.Sleep((int)(Frames.Length * 1000));
                    }
                    break;
                default:
                    var browser = host.GetAtomByUid("MCWebBrowser")?.GetStorableByID("BrowserGUI").GetComponent<Browser>();
                    if (!words[0].StartsWith("/")) Console.WriteLine("unknown line: " + line);
                    else if (browser == null) Console.WriteLine("no panel to call from");
                    else browser.CallFromPage("gameExec", words[0], rest == "" ? "{}" : rest, (++id).ToString());
                    break;
            }
            Frames.Settle();
            Print();
        }
        host.Quit();
        Print();
    }

    static void Look(SuperController host)
    {
        foreach (var a in host.GetAtoms())
        {
            var p = a.GetStorableByID("control").transform.position;
            Console.WriteLine(FormattableString.Invariant($"atom {a.uid} {a.type} on={a.on} collision={a.collisionEnabled} at ({p.x:0.###}, {p.y:0.###}, {p.z:0.###})"));
        }
        foreach (var label in UnityEngine.Object.FindObjectsOfType<TextMesh>()) Console.WriteLine("label " + label.text);
    }

    static void Print()
    {
        pageSeen = Drain(Browser.page, pageSeen, e => e[0] == "url" ? e[2] + " opens " + e[1] : "page " + e[0] + "(" + string.Join(", ", e.Skip(1)) + ")");
        shownSeen = Drain(SuperController.shown, shownSeen, s => "host " + s);
        openedSeen = Drain(Application.openedURLs, openedSeen, u => "opened outside " + u);
    }

    // Prints what was added to a list since it was last seen; the sync thread may add to it meanwhile.
    static int Drain<T>(List<T> list, int seen, Func<T, string> show)
    {
        lock (list)
        {
            foreach (var e in list.Skip(seen)) Console.WriteLine(show(e));
            return list.Count;
        }
    }
}
