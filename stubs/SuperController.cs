// Stand-in for the host game's SuperController (the host program is not on these machines and is
// not rebuilt): the scene and its atoms, the HUD, what the host shows and, for the host, starting
// with its empty scene, adding a session plugin, loading a scene, the launch button and quitting.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MVR.FileManagementSecure;
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;

public class SuperController : MonoBehaviour
{
    public static SuperController singleton;

    public delegate void OnSceneLoaded();
    public OnSceneLoaded onSceneLoadedHandlers;

    public enum GameMode { Play, Edit }

    /// <summary>
    /// For the host: what it shows, in order: log messages and errors, help text, the HUD, the game
    /// mode, hub details, messages broadcast to the scene and those the loaded plugins get.
    /// </summary>
    public static readonly List<string> shown = new List<string>();

    /// <summary>For the host: the canvases it draws.</summary>
    public readonly List<Canvas> canvases = new List<Canvas>();

    public Transform mainHUD;
    public Transform centerCameraTarget;
    public HubBrowse hubBrowser = new HubBrowse();
    internal Transform buttonPrefab;
    readonly List<Atom> atoms = new List<Atom>();
    GameMode mode;

    static readonly Dictionary<string, Vector3> PersonControls = new Dictionary<string, Vector3>
    {
        { "hipControl", new Vector3(0, 1, 0) },
        { "chestControl", new Vector3(0, 1.3f, 0) },
        { "headControl", new Vector3(0, 1.6f, 0) },
        { "lHandControl", new Vector3(-0.3f, 1, 0) },
        { "rHandControl", new Vector3(0.3f, 1, 0) },
        { "lFootControl", new Vector3(-0.1f, 0, 0) },
        { "rFootControl", new Vector3(0.1f, 0, 0) },
    };

    public GameMode gameMode
    {
        get => mode;
        set { mode = value; Show("game mode: " + value); }
    }

    internal static void Show(string line)
    {
        lock (shown) shown.Add(line);
    }

    public static void LogError(string err) => Show("error: " + err);
    public static void LogMessage(string err) => Show("message: " + err);
    public void SetHelpHUDText(string text) => Show("help: " + text);
    public void ShowMainHUD(bool show, bool setAutoShow) => Show(show ? "main HUD shown" : "main HUD hidden");

    public List<Atom> GetAtoms() => atoms.ToList();
    public Atom GetAtomByUid(string uid) => atoms.FirstOrDefault(a => a.uid == uid);

    public IEnumerator AddAtomByType(string type, string uid, bool userInvoked = false, bool forceSelect = false, bool forceFocus = false)
    {
        yield return null;
        CreateAtom(type, uid);
    }

    public void RemoveAtom(Atom atom)
    {
        atoms.Remove(atom);
        Destroy(atom.gameObject);
    }

    public void AddCanvas(Canvas canvas) => canvases.Add(canvas);
    public void RemoveCanvas(Canvas canvas) => canvases.Remove(canvas);

    /// <summary>Turns Creator.Name.latest:/path into the highest installed version's Creator.Name.N:/path.</summary>
    public string NormalizeLoadPath(string path)
    {
        var at = path.IndexOf(".latest:");
        if (at < 0) return path;
        var package = path.Substring(0, at) + ".";
        var versions = FileManagerSecure.GetDirectories("AddonPackages")
            .Select(d => d.Substring("AddonPackages\\".Length))
            .Where(n => n.StartsWith(package) && int.TryParse(n.Substring(package.Length), out _))
            .Select(n => int.Parse(n.Substring(package.Length))).ToList();
        return versions.Count == 0 ? path : package + versions.Max() + path.Substring(at + ".latest".Length);
    }

    public new void BroadcastMessage(string methodName, object value, SendMessageOptions options)
    {
        Show("broadcast: " + methodName + (value is string s ? " " + s : ""));
        base.BroadcastMessage(methodName, value, options);
    }

    Atom CreateAtom(string type, string uid)
    {
        var atom = new GameObject(uid).AddComponent<Atom>();
        atom.transform.SetParent(transform);
        atom.uid = uid;
        atom.type = type;
        atom.category = type == "AudioSource" ? "Sound" : type.EndsWith("Trigger") ? "Triggers" : "Misc";
        atom.AddStorable<FreeControllerV3>("control");
        if (type == "Person")
        {
            foreach (var c in PersonControls) atom.AddStorable<FreeControllerV3>(c.Key).transform.localPosition = c.Value;
            atom.AddStorable<DAZCharacterSelector>("geometry");
        }
        if (type == "Person" || type == "CoreControl") atom.AddStorable<MVRPluginManager>("PluginManager");
        if (type.StartsWith("Web"))
        {
            atom.AddStorable<VRWebBrowser>("BrowserGUI");
            atom.AddStorable<SetTransformScale>("scale");
        }
        atoms.Add(atom);
        return atom;
    }

    static Transform Path(Transform parent, string path)
    {
        foreach (var name in path.Split('/'))
        {
            var child = new GameObject(name).transform;
            child.SetParent(parent, false);
            parent = child;
        }
        return parent;
    }

    /// <summary>For the host: starts it in the current directory, as a fresh install has it, with its empty scene (CoreControl and [CameraRig]).</summary>
    public static SuperController Boot()
    {
        foreach (var dir in new[] { "Saves/PluginData", "Saves/scene", "AddonPackages" }) Directory.CreateDirectory(dir);
        lock (shown) shown.Clear();
        lock (Browser.page) Browser.page.Clear();
        lock (Application.openedURLs) Application.openedURLs.Clear();

        var host = singleton = new GameObject("SceneRoot").AddComponent<SuperController>();
        host.mainHUD = new GameObject("MainHUD").transform;
        var sceneControl = Path(host.mainHUD, "LowerHUDPivot/LowerHUDFlip/Scene Control Canvas");
        Path(sceneControl, "Toolbar/AutoLayoutArea/ButtonOpenSceneFullDialog").gameObject.AddComponent<Button>();
        Path(sceneControl, "Panel/ClickForMoreOptions/OtherOptionsPopup");

        var button = new GameObject("Button", typeof(RectTransform), typeof(Button));
        var ui = button.AddComponent<UIDynamicButton>();
        ui.button = button.GetComponent<Button>();
        var text = new GameObject("Text", typeof(RectTransform), typeof(Text));
        text.transform.SetParent(button.transform, false);
        ui.buttonText = text.GetComponent<Text>();
        host.buttonPrefab = button.transform;

        host.CreateAtom("CoreControl", "CoreControl");
        host.centerCameraTarget = Path(host.CreateAtom("CameraRig", "[CameraRig]").GetStorableByID("control").transform, "CenterEye");
        host.centerCameraTarget.localPosition = new Vector3(0, 1.6f, 0);
        return host;
    }

    /// <summary>For the host: adds a session plugin on its own object below the scene root, sets its manager, then calls Init().</summary>
    public T AddPlugin<T>() where T : MVRScript
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.SetParent(transform);
        var script = go.AddComponent<T>();
        script.manager = (MVRPluginManager)GetAtomByUid("CoreControl").GetStorableByID("PluginManager");
        script.Init();
        return script;
    }

    /// <summary>For the host: loads a saved scene file ({"atoms":[…]}), or its empty scene, then calls the scene-loaded handlers.</summary>
    public void LoadScene(string path = null)
    {
        foreach (var atom in atoms.Where(a => a.uid != "CoreControl" && a.uid != "[CameraRig]").ToArray()) RemoveAtom(atom);
        if (path != null)
            foreach (JSONClass saved in JSON.Parse(FileManagerSecure.ReadAllText(path))["atoms"].AsArray)
                (GetAtomByUid(saved["id"]) ?? CreateAtom(saved["type"], saved["id"])).Restore(saved, true, true, true, null, false, false, true, false);
        onSceneLoadedHandlers?.Invoke();
    }

    /// <summary>For the host: the user clicks the button on a canvas.</summary>
    public static void Click(Canvas canvas) => canvas.GetComponentInChildren<Button>().onClick.Invoke();

    /// <summary>For the host: the pointer enters or leaves the button on a canvas.</summary>
    public static void Point(Canvas canvas, bool enter)
    {
        var button = canvas.GetComponentInChildren<Button>().gameObject;
        if (enter) button.GetComponent<IPointerEnterHandler>()?.OnPointerEnter(new PointerEventData());
        else button.GetComponent<IPointerExitHandler>()?.OnPointerExit(new PointerEventData());
    }

    /// <summary>For the host: quits; every object is destroyed, the host's own last.</summary>
    public void Quit()
    {
        var own = new[] { gameObject, mainHUD.gameObject, buttonPrefab.gameObject };
        foreach (var t in FindObjectsOfType<Transform>().Where(t => t.parent is null && !own.Contains(t.gameObject))) Destroy(t.gameObject);
        foreach (var go in own) Destroy(go);
    }
}

public class HubBrowse
{
    public void OpenDetail(string resourceId, bool isPackageName = false) =>
        SuperController.Show("hub detail: " + resourceId + (isPackageName ? " (package)" : ""));
}
