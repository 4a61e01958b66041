using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using MiraTra;
using SimpleJSON;
using UnityEngine;
using Xunit;
using Browser = ZenFulcrum.EmbeddedBrowser.Browser;

// The plugin keeps static state (Globals, the page's browser, Const.UpdateInterval): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as the start program does: a fresh host in a folder of its own with MiraTra added
/// as a session plugin; the page calls gameExec on the panel's browser. The host quits at the end.
/// </summary>
public abstract class HostTest : IDisposable
{
    protected const string AvatarFile = "{'atoms':[{'id':'Person','type':'Person','on':'true','storables':[" +
        "{'id':'control','position':{'x':'1','y':'0','z':'2'}}," +
        "{'id':'geometry','character':'Male 1','clothing':[{'id':'Shirt','enabled':'true'}],'hair':[{'id':'Short','enabled':'true'}],'morphs':[{'uid':'Smile','value':'0.5'}]}," +
        "{'id':'PluginManager','plugins':{}}]}]}";
    protected const string AvatarSource = @",'source':{'path':'Saves\\scene\\avatar.json','uid':'Person'}";
    protected const string OwnPackageSource = @",'source':{'path':'AddonPackages\\MiraTra.MiraTra.1.var:\\Saves\\scene\\main.json','uid':'Person'}";

    readonly string before = Environment.CurrentDirectory;
    readonly CultureInfo culture = CultureInfo.CurrentCulture;
    readonly string folder = Path.Combine(Path.GetTempPath(), "miratra-" + Guid.NewGuid().ToString("N"));
    protected readonly SuperController host;
    protected readonly MiraTra.MiraTra plugin;
    int ids;

    protected HostTest()
    {
        Directory.CreateDirectory(folder);
        Environment.CurrentDirectory = folder;
        host = SuperController.Boot();
        plugin = host.AddPlugin<MiraTra.MiraTra>();
    }

    public void Dispose()
    {
        host.Quit();
        Const.UpdateInterval = 50;
        Environment.CurrentDirectory = before;
        CultureInfo.CurrentCulture = culture;
        Directory.Delete(folder, true);
    }

    /// <summary>Single quotes stand in for double quotes, as in the plugin's own JSON templates.</summary>
    protected static string J(string text) => text.Replace('\'', '"');

    protected static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, J(text));
    }

    /// <summary>The host loads a scene of these atoms, or its empty scene.</summary>
    protected void Load(string atoms = null)
    {
        if (atoms != null) Write("Saves/scene/test.json", "{'atoms':[" + atoms + "]}");
        host.LoadScene(atoms == null ? null : @"Saves\scene\test.json");
        Frames.Settle();
    }

    /// <summary>The page calls gameExec(route, json, id) with the next id.</summary>
    protected string Exec(string route, string json = "{}")
    {
        var id = (++ids).ToString();
        Atom("MCWebBrowser").GetStorableByID("BrowserGUI").GetComponent<Browser>().CallFromPage("gameExec", route, J(json), id);
        Frames.Settle();
        return id;
    }

    protected string Chat(string chatAtoms, params string[] chatters) =>
        Exec("/chat", "{'chat':{'id':'c','info':{'atoms':[" + chatAtoms + "]},'chatters':[" + string.Join(",", chatters) + "]}}");

    protected static string Chatter(string name, string atoms) =>
        "{'id':'" + name + "','user':{'username':'" + name + "'},'info':{'atoms':[" + atoms + "]}}";

    protected static string Avatar(string uid, string more = "") => "{'uid':'" + uid + "','type':'Person'" + more + "}";

    /// <summary>Bob (this user: atom a1 from Saves\scene\avatar.json) and eve (atom p from the plugin's own package) chat.</summary>
    protected void BobAndEve(string eve = "")
    {
        Write("Saves/scene/avatar.json", AvatarFile);
        Chat("", Chatter("bob", Avatar("a1", ",'isMe':true" + AvatarSource)), Chatter("eve", Avatar("p", eve + OwnPackageSource)));
    }

    protected static List<string[]> Page(string function)
    {
        lock (Browser.page) return Browser.page.Where(e => e[0] == function).ToList();
    }

    protected static string Back(string id) => Page("miraTraBack").Single(e => e[1] == id)[2];
    protected static string PanelUrl => Page("url").Last(e => e[2] == "MCWebBrowser")[1];

    /// <summary>A parameter of the panel's newest URL.</summary>
    protected static JSONNode Param(string name)
    {
        var part = PanelUrl.Split('?', '&').Single(p => p.StartsWith(name + "="));
        return JSON.Parse(Uri.UnescapeDataString(part.Substring(name.Length + 1)));
    }

    protected static List<JSONNode> Syncs() => Page("miraTraSync").Select(e => JSON.Parse(e[1])).ToList();

    /// <summary>The updates for one atom in the page's miraTraSync calls from index from on.</summary>
    protected static List<JSONNode> Updates(string uid, int from = 0) =>
        Syncs().Skip(from).SelectMany(s => s["info"]["us"].AsArray).Where(u => u["i"].Value == uid).ToList();

    protected static List<string> Shown
    {
        get { lock (SuperController.shown) return SuperController.shown.ToList(); }
    }

    protected static List<string> Labels() => UnityEngine.Object.FindObjectsOfType<TextMesh>().Select(t => t.text).OrderBy(t => t).ToList();

    protected Atom Atom(string uid) => host.GetAtomByUid(uid);
    protected Transform Control(string uid, string id = "control") => Atom(uid).GetStorableByID(id).transform;
    protected DAZCharacterSelector Geometry(string uid) => (DAZCharacterSelector)Atom(uid).GetStorableByID("geometry");

    protected static void AssertNear(Vector3 expected, Vector3 actual) =>
        Assert.True((expected - actual).sqrMagnitude < 1e-6f, $"expected ({expected.x}, {expected.y}, {expected.z}), got ({actual.x}, {actual.y}, {actual.z})");

    /// <summary>Runs frames until the condition holds, polling for at most five seconds.</summary>
    protected static bool WaitFor(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.ElapsedMilliseconds > 5000) return false;
            Frames.Run();
            Thread.Sleep(10);
        }
        return true;
    }
}
