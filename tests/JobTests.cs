/*
 * Runs one xUnit test per numbered job against the host simulated by HostTest, and inspects its
 * plugin, host and Globals state. Most tests first call Load so the panel atom exists. They then
 * drive a route with Exec and read what the page received through Page, Back and Param, or what
 * the host recorded in Shown. Chat, BobAndEve and Write set up chatters, avatars and files that
 * later routes depend on. Sync tests poll with WaitFor because updates go out on a timed loop, not
 * from the route call itself.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MiraTra;
using UnityEngine;
using Xunit;
using Browser = ZenFulcrum.EmbeddedBrowser.Browser;

/// <summary>One test for each job in JOBS.md, numbered as there.</summary>
public class JobTests : HostTest
{
    /// <summary>
    /// Checks start-up wiring: the app object carries a dispatcher and an App, Globals points at
    /// the plugin and its manager, and the single canvas sits under the main HUD. Adding the plugin
    /// a second time must leave Globals.mvrScript on the first instance and must add neither a
    /// canvas nor a second App.
    /// </summary>
    [Fact]
    public void J01_start_makes_one_app_with_a_launch_button_and_a_second_init_changes_nothing()
    {
        var app = GameObject.Find("MiraTraApp");
        Assert.NotNull(app.GetComponent<UnityMainThreadDispatcher>());
        Assert.Same(app.GetComponent<App>(), Globals.app);
        Assert.Same(plugin, Globals.mvrScript);
        Assert.Same(plugin.manager, Globals.manager);
        var canvas = Assert.Single(host.canvases);
        Assert.Same(host.mainHUD, canvas.transform.parent);
        var button = canvas.GetComponentInChildren<UIDynamicButton>();
        Assert.Equal(("MiraTra", Color.black, Color.white), (button.label, button.buttonColor, button.textColor));
        // Loading a scene creates the panel atom, so the second AddPlugin below runs with the
        // panel already present.
        Load();
        Assert.NotNull(Atom("MCWebBrowser"));
        host.AddPlugin<MiraTra.MiraTra>();
        Assert.Same(plugin, Globals.mvrScript);
        Assert.Single(host.canvases);
        Assert.Single(Object.FindObjectsOfType<App>());
    }

    /// <summary>
    /// The panel is placed at the camera target plus (0.4, 0, -1), scaled to 0.4 and parented to
    /// the camera rig. With no queued motion and no lobby atom, it opens the search page with an
    /// empty payload.
    /// </summary>
    [Fact]
    public void J02_scene_load_opens_the_panel_in_front_of_the_camera_at_search_or_lobby()
    {
        Load();
        var panel = Atom("MCWebBrowser");
        Assert.Equal("WebPanelEmissive", panel.type);
        AssertNear(host.centerCameraTarget.position + new Vector3(0.4f, 0, -1), Control("MCWebBrowser").position);
        Assert.Equal(0.4f, panel.GetStorableByID("scale").transform.localScale.x);
        Assert.Same(Control("[CameraRig]"), panel.transform.parent);
        Assert.StartsWith("https://chat-app.example/chats/search?payload=", PanelUrl);
        Assert.Equal("{}", Param("payload").ToString());
        Assert.Equal(J("{'env':'vam','ctx':'1','ver':'38','local':'{}'}"), Param("context").ToString());
        // No AddonPackages folders exist here, so the package list answers an empty result.
        Assert.Equal(J("{'result':[]}"), Back(Exec("/packages")));
        // A scene holding an atom with id _MCLobby switches the panel to the motion page with a
        // lobby payload.
        Load("{'id':'_MCLobby','type':'Empty'}");
        Assert.StartsWith("https://chat-app.example/chats/motion?", PanelUrl);
        Assert.Equal(J("{'motion':{'type':'lobby','lobbyIdx':'2'}}"), Param("payload").ToString());
    }

    /// <summary>
    /// The first click opens the panel, and Settle lets it reach its place. Each later click
    /// toggles it down by 10 and back, compared to three decimal places.
    /// </summary>
    [Fact]
    public void J03_launch_button_opens_hides_and_shows_the_panel_and_sets_the_help_text()
    {
        var canvas = host.canvases.Single();
        SuperController.Click(canvas);
        Frames.Settle();
        var y = Control("MCWebBrowser").position.y;
        SuperController.Click(canvas);
        Assert.Equal(y - 10, Control("MCWebBrowser").position.y, 3);
        SuperController.Click(canvas);
        Assert.Equal(y, Control("MCWebBrowser").position.y, 3);
        // Pointing at the canvas sets the help text to the app name, and pointing away clears it
        // to an empty string.
        SuperController.Point(canvas, true);
        Assert.Equal("help: MiraTra", Shown.Last());
        SuperController.Point(canvas, false);
        Assert.Equal("help: ", Shown.Last());
    }

    /// <summary>
    /// Destroying the plugin's GameObject clears Globals.mvrScript but leaves the App and its
    /// GameObject alive. A re-added plugin therefore becomes the new script while reusing the same
    /// App.
    /// </summary>
    [Fact]
    public void J04_removing_the_plugin_clears_the_script_and_keeps_the_app()
    {
        var app = Globals.app;
        Object.Destroy(plugin.gameObject);
        Assert.Null(Globals.mvrScript);
        Assert.Same(app, Globals.app);
        Assert.NotNull(GameObject.Find("MiraTraApp"));
        var again = host.AddPlugin<MiraTra.MiraTra>();
        Assert.Same(again, Globals.mvrScript);
        Assert.Same(app, Globals.app);
    }

    /// <summary>
    /// Destroying the app at quit must undo its effects on the host: the canvas, the panel atom and
    /// the scene-load handler are removed, and a destroyed-provider broadcast is shown.
    /// </summary>
    [Fact]
    public void J05_app_destroyed_at_quit_stops_syncing_and_removes_what_it_added()
    {
        Load();
        BobAndEve();
        // Waits until syncing has really started, so the later unchanged count proves it stopped
        // rather than never ran.
        Assert.True(WaitFor(() => Page("miraTraSync").Count > 0));
        Object.Destroy(GameObject.Find("MiraTraApp"));
        Assert.Empty(host.canvases);
        Assert.Null(Atom("MCWebBrowser"));
        Assert.Null(host.onSceneLoadedHandlers);
        Assert.Contains("broadcast: OnActionsProviderDestroyed", Shown);
        // The first pause lets any send already in flight land before the baseline is taken. The
        // count must then stay the same over the next 300 ms.
        Thread.Sleep(100);
        var sent = Page("miraTraSync").Count;
        Thread.Sleep(300);
        Assert.Equal(sent, Page("miraTraSync").Count);
    }

    /// <summary>
    /// After the camera moves and the frames run, the label's forward axis must point along the
    /// direction from the camera to the label.
    /// </summary>
    [Fact]
    public void J06_labels_turn_to_face_the_camera_each_physics_step()
    {
        Load();
        BobAndEve();
        var label = Object.FindObjectsOfType<TextMesh>().Single(t => t.text == "@bob_a1").transform;
        host.centerCameraTarget.position = new Vector3(5, 1, -4);
        Frames.Run();
        var away = label.position - host.centerCameraTarget.position;
        var facing = label.rotation * new Vector3(0, 0, 1);
        // facing is a unit vector, so the dot product divided by the length of away is the cosine
        // of the angle between them. A value above 0.999 means within about 2.6 degrees.
        Assert.True(facing.x * away.x + facing.y * away.y + facing.z * away.z > 0.999 * System.Math.Sqrt(away.sqrMagnitude));
    }

    [Fact]
    public void J07_start_route_opens_the_panel_again()
    {
        Load();
        var old = Atom("MCWebBrowser");
        var urls = Page("url").Count;
        Exec("/start");
        // Unity's overloaded == reports a destroyed object as null while the C# reference still
        // exists. Assert.Null checks only the reference, so it would not see the destruction.
        Assert.True(old == null);
        Assert.NotNull(Atom("MCWebBrowser"));
        // Reopening sends exactly one new URL to the page.
        Assert.Equal(urls + 1, Page("url").Count);
    }

    /// <summary>
    /// A motion queued by /create or /join is used by the next Load only, and the Load after that
    /// falls back to search. /join-cancel drops a queued motion before it is used.
    /// </summary>
    [Fact]
    public void J08_create_and_join_queue_a_motion_for_the_next_load_and_cancel_clears_it()
    {
        Load();
        Exec("/create", "{'chatId':'c1'}");
        Load();
        Assert.StartsWith("https://chat-app.example/chats/motion?", PanelUrl);
        Assert.Equal(J("{'motion':{'chatId':'c1'}}"), Param("payload").ToString());
        Load();
        Assert.StartsWith("https://chat-app.example/chats/search?", PanelUrl);
        Exec("/join", "{'chatId':'c2'}");
        Exec("/join-cancel");
        Load();
        Assert.StartsWith("https://chat-app.example/chats/search?", PanelUrl);
    }

    /// <summary>
    /// Without a queued motion the route answers an error. With one, keys are merged: x goes from 0
    /// to 1, y is added and chatId is kept.
    /// </summary>
    [Fact]
    public void J09_update_motion_merges_into_a_queued_motion_only()
    {
        Load();
        Assert.Equal(J("{'error':'no motion'}"), Back(Exec("/update-motion", "{'x':'1'}")));
        Exec("/create", "{'chatId':'c1','x':'0'}");
        Assert.Equal(J("{'result':{}}"), Back(Exec("/update-motion", "{'x':'1','y':'2'}")));
        Load();
        Assert.Equal(J("{'motion':{'chatId':'c1','x':'1','y':'2'}}"), Param("payload").ToString());
    }

    /// <summary>
    /// Unlike /create, /create-local does not wait for a scene load. The old panel is destroyed and
    /// the new one opens on the motion at once.
    /// </summary>
    [Fact]
    public void J10_create_local_reopens_the_panel_at_the_motion()
    {
        Load();
        var old = Atom("MCWebBrowser");
        Exec("/create-local", "{'type':'local'}");
        Assert.True(old == null);
        Assert.StartsWith("https://chat-app.example/chats/motion?", PanelUrl);
        Assert.Equal(J("{'motion':{'type':'local'}}"), Param("payload").ToString());
    }

    /// <summary>
    /// Each avatar becomes an atom named MC_, then the username, an underscore and the avatar uid.
    /// For example, bob with a1 gives MC_bob_a1.
    /// </summary>
    [Fact]
    public void J11_chat_builds_restores_labels_and_removes_the_avatars()
    {
        Load();
        Write("Saves/scene/avatar.json", AvatarFile);
        var bob = Chatter("bob", Avatar("a1", ",'isMe':true" + AvatarSource));
        Chat("{'uid':'guide','type':'Person'}", bob, Chatter("eve", Avatar("p", OwnPackageSource)));
        var me = Atom("MC_bob_a1");
        AssertNear(new Vector3(1, 0, 2), Control("MC_bob_a1").position);
        // The own avatar gets collision off plus Embody and Glance. Eve's avatar gets only Glance,
        // again numbered from 1000.
        Assert.False(me.collisionEnabled);
        Assert.Equal(new[] { "plugin#1000_Embody", "plugin#1001_Glance" }, me.GetStorableIDs().Where(i => i.StartsWith("plugin#")));
        Assert.Equal(new[] { "plugin#1000_Glance" }, Atom("MC_eve_p").GetStorableIDs().Where(i => i.StartsWith("plugin#")));
        // Embody's UI is opened on the own avatar as the last step, after the HUD is shown and
        // Edit mode is set.
        Assert.Equal(new[] { "main HUD shown", "game mode: Edit", "MC_bob_a1 plugin#1000_Embody: SelectAndOpenUI" }, Shown.Skip(Shown.Count - 3));
        // Avatar atoms are labelled with @ and their uid, and the chat atom by its uid alone.
        Assert.Equal(new[] { "@bob_a1", "@eve_p", "guide" }, Labels());
        // A second chat with only bob keeps the very same atom instance and removes eve's. An
        // empty chat then removes the rest, the chat atom included.
        Chat("{'uid':'guide','type':'Person'}", bob);
        Assert.Same(me, Atom("MC_bob_a1"));
        Assert.Null(Atom("MC_eve_p"));
        Exec("/chat", "{}");
        Assert.Null(Atom("MC_bob_a1"));
        Assert.Null(Atom("guide"));
    }

    /// <summary>
    /// With forced false, a reload restores only atoms not yet applied. The first call applies the
    /// Male file and keeps the atom where it was moved, at (3, 0, 3). The second call ignores the
    /// Female file, and forced true then applies it.
    /// </summary>
    [Fact]
    public void J12_reload_restores_unapplied_atoms_or_all_when_forced_keeping_their_place()
    {
        Load();
        var bob = Chatter("bob", Avatar("a1", AvatarSource));
        Chat("", bob);
        Control("MC_bob_a1").position = new Vector3(3, 0, 3);
        Write("Saves/scene/avatar.json", AvatarFile);
        Exec("/reload", "{'chatter':" + bob + ",'forced':false}");
        Assert.Equal(DAZCharacterSelector.Gender.Male, Geometry("MC_bob_a1").gender);
        AssertNear(new Vector3(3, 0, 3), Control("MC_bob_a1").position);
        Write("Saves/scene/avatar.json", AvatarFile.Replace("Male", "Female"));
        Exec("/reload", "{'chatter':" + bob + ",'forced':false}");
        Assert.Equal(DAZCharacterSelector.Gender.Male, Geometry("MC_bob_a1").gender);
        Exec("/reload", "{'chatter':" + bob + ",'forced':true}");
        Assert.Equal(DAZCharacterSelector.Gender.Female, Geometry("MC_bob_a1").gender);
    }

    /// <summary>
    /// The tick arrives as the string 200 and ends up as the number 200 in Const.UpdateInterval.
    /// </summary>
    [Fact]
    public void J13_update_sync_sets_the_sync_interval()
    {
        Load();
        Exec("/update-sync", "{'tick':'200'}");
        Assert.Equal(200, Const.UpdateInterval);
    }

    /// <summary>
    /// Zed's permission '2' does not grant control. The full state therefore lists bob's own atom
    /// and eve's permitted one, but not zed's.
    /// </summary>
    [Fact]
    public void J14_ask_init_sends_the_full_state_of_the_atoms_this_user_controls()
    {
        Load();
        Write("Saves/scene/avatar.json", AvatarFile);
        Chat("", Chatter("bob", Avatar("a1", ",'isMe':true" + AvatarSource)), Chatter("eve", Avatar("p", ",'permission':'1'")),
            Chatter("zed", Avatar("z", ",'permission':'2'")));
        Exec("/set-atom-info", "{'uid':'MC_bob_a1','values':{'collisionEnabled':'1'}}");
        // Waiting until the collision change has already been sent shows that the full state
        // repeats values even when they are unchanged since the last send.
        Assert.True(WaitFor(() => Updates("MC_bob_a1").Any(u => u["tbl"] != null)));
        var before = Page("miraTraSync").Count;
        Exec("/ask-init");
        // The full-state message is the single sync after the baseline whose text contains a ts
        // key.
        var full = Syncs().Skip(before).Single(s => s.ToString().Contains("\"ts\""))["info"]["us"].AsArray.ToList();
        Assert.Equal(new[] { "MC_bob_a1", "MC_eve_p" }, full.Select(u => u["i"].Value));
        // Each controlled atom reports eight transforms in the full state.
        Assert.All(full, u => Assert.Equal(8, u["ts"].Count));
        Assert.Equal(J("{'collisionEnabled':'1'}"), full[0]["tbl"].ToString());
    }

    /// <summary>
    /// Waiting for a first transform update sets the baseline. Later messages then hold only the
    /// three changes: the head position, the Smile morph and the removed shirt.
    /// </summary>
    [Fact]
    public void J15_sync_loop_sends_only_what_changed_on_the_atoms_this_user_controls()
    {
        Load();
        BobAndEve();
        Assert.True(WaitFor(() => Updates("MC_bob_a1").Any(u => u["ts"] != null)));
        var before = Page("miraTraSync").Count;
        Control("MC_bob_a1", "headControl").position = new Vector3(0, 2, 0);
        Geometry("MC_bob_a1").morphBank1.GetMorphByUid("Smile").SetValue(0.9f);
        Geometry("MC_bob_a1").SetActiveClothingItem("Shirt", false);
        Assert.True(WaitFor(() => new[] { "ts", "ms", "cs" }.All(k => Updates("MC_bob_a1", before).Any(u => u[k] != null))));
        var later = Updates("MC_bob_a1", before);
        // Only headControl appears among the transforms, because it is the only controller that
        // moved.
        Assert.Equal(new[] { "headControl" }, later.Where(u => u["ts"] != null).SelectMany(u => u["ts"].AsArray).Select(t => t["n"].Value).Distinct());
        Assert.Equal("0.9", later.First(u => u["ms"] != null)["ms"]["Smile"].Value);
        Assert.Equal(J("{'Shirt':'0'}"), later.First(u => u["cs"] != null)["cs"].ToString());
        // Eve's avatar is not controlled by this user, so nothing is sent for it.
        Assert.Empty(Updates("MC_eve_p"));
    }

    /// <summary>
    /// Before any chat is set, a /sync is ignored, so collision stays on despite the incoming '0'.
    /// </summary>
    [Fact]
    public void J16_sync_applies_a_peers_update_once_a_chat_is_set()
    {
        Load("{'id':'x','type':'Person'}");
        Exec("/sync", "{'info':{'us':[{'i':'x','tbl':{'collisionEnabled':'0'}}]}}");
        Assert.True(Atom("x").collisionEnabled);
        BobAndEve();
        Assert.True(WaitFor(() => Updates("MC_bob_a1").Any(u => u["ts"] != null)));
        // de-DE uses a comma as the decimal separator. Reading 1.5 back as 1.5 shows that incoming
        // numbers do not depend on the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        // The noControl entry does not stop the rest of the update from being applied.
        Exec("/sync", "{'id':'u2','info':{'us':[{'i':'MC_bob_a1','ts':[{'n':'noControl','t':{'p':'1,1,1','r':'0,0,0,1'}},{'n':'headControl','t':{'p':'1.5,2,3','r':'0,0,0,1'}}]," +
            "'tbl':{'collisionEnabled':'1'},'ms':{'Smile':'0.9'},'cs':{'Shirt':'0'},'hs':{'Short':'0'}}]}}");
        var before = Page("miraTraSync").Count;
        AssertNear(new Vector3(1.5f, 2, 3), Control("MC_bob_a1", "headControl").position);
        Assert.True(Atom("MC_bob_a1").collisionEnabled);
        var geometry = Geometry("MC_bob_a1");
        Assert.Equal(0.9f, geometry.morphBank1.GetMorphByUid("Smile").morphValue);
        Assert.False(geometry.clothingItems.Single().active || geometry.hairItems.Single().active);
        // Once three or more own updates have gone out, none of them carries transforms. The head
        // position set by the peer is not echoed back as a local move.
        Assert.True(WaitFor(() => Updates("MC_bob_a1", before).Count >= 3));
        Assert.DoesNotContain(Updates("MC_bob_a1", before), u => u["ts"] != null);
    }

    /// <summary>
    /// Receives the broadcast the way a scene plugin would. The received route calls a method named
    /// MiraTraReceived_ plus the event name, here E, and the JSON text is stored in got.
    /// </summary>
    class Listener : MonoBehaviour
    {
        public string got;
        void MiraTraReceived_E(string json) => got = json;
    }

    [Fact]
    public void J17_received_is_broadcast_to_the_scene_and_MiraTraSend_reaches_the_page()
    {
        Load();
        var listener = new GameObject("scene plugin").AddComponent<Listener>();
        listener.transform.SetParent(host.transform);
        Exec("/received", "{'data':{'metadata':{'event':'E'},'x':'1'}}");
        // Only the data object is delivered, without its wrapping key.
        Assert.Equal(J("{'metadata':{'event':'E'},'x':'1'}"), listener.got);
        GameObject.Find("MiraTraApp").SendMessage("MiraTraSend", J("{'a':'1'}"), SendMessageOptions.DontRequireReceiver);
        // MiraTraSend forwards its JSON unchanged to the page as the call's second argument.
        Assert.Equal(J("{'a':'1'}"), Page("miraTraSend").Single()[1]);
    }

    [Fact]
    public void J18_hub_opens_the_detail_in_the_hosts_hub_browser()
    {
        Load();
        // With isPkg true, the host shows the detail as a package.
        Exec("/hub", "{'idx':'123','isPkg':true}");
        Assert.Contains("hub detail: 123 (package)", Shown);
    }

    [Fact]
    public void J19_hub_info_answers_with_what_the_url_holds_or_the_requests_error()
    {
        // Binding a listener to port 0 gets a free port from the OS. The listener is stopped at
        // once so HttpListener can take the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using (var server = new HttpListener())
        {
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            Task.Run(() =>
            {
                // Serves exactly the two requests made below: /r/1 answers 200, any other path
                // 404, both with the same body.
                for (var i = 0; i < 2; i++)
                {
                    var context = server.GetContext();
                    context.Response.StatusCode = context.Request.Url.AbsolutePath == "/r/1" ? 200 : 404;
                    var body = Encoding.UTF8.GetBytes("hub page");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            Load();
            var found = Exec("/hub-info", $"{{'url':'http://127.0.0.1:{port}/r/1'}}");
            var missing = Exec("/hub-info", $"{{'url':'http://127.0.0.1:{port}/r/2'}}");
            // The requests finish asynchronously, so the test waits for both answers before
            // reading them.
            Assert.True(WaitFor(() => Page("miraTraBack").Count == 2));
            Assert.Equal(J("{'result':'hub page'}"), Back(found));
            // A failed request answers its status line as the error instead of the body.
            Assert.Equal(J("{'error':'HTTP/1.1 404 Not Found'}"), Back(missing));
        }
    }

    [Fact]
    public void J20_open_url_opens_outside_the_host()
    {
        Load();
        Exec("/open-url", "{'url':'https://example.org/x'}");
        Assert.Equal(new[] { "https://example.org/x" }, Application.openedURLs);
    }

    /// <summary>
    /// With UserData000007 as the largest file, the data goes to UserData000008. /start then reads
    /// the newest file back into context.local as JSON text.
    /// </summary>
    [Fact]
    public void J21_user_data_is_saved_one_version_past_the_largest_and_read_into_the_context()
    {
        Load();
        Write("Saves/MiraTra/UserData/UserData000007.json", "{'old':'1'}");
        Exec("/user-data", "{'data':{'a':'1'}}");
        Assert.Equal(J("{'a':'1'}"), File.ReadAllText("Saves/MiraTra/UserData/UserData000008.json"));
        Exec("/start");
        Assert.Equal(J("{'a':'1'}"), Param("context")["local"].Value);
        // Without Saves/PluginData the route writes nothing, not even the Saves/MiraTra folder,
        // and shows a message instead.
        Directory.Delete("Saves/PluginData");
        Directory.Delete("Saves/MiraTra", true);
        Exec("/user-data", "{'data':{'b':'1'}}");
        Assert.False(Directory.Exists("Saves/MiraTra"));
        Assert.Contains(@"message: BrowserAssist: this function requires the folder Saves\PluginData to exist.", Shown);
    }

    [Fact]
    public void J22_packages_lists_the_addon_package_folders()
    {
        Directory.CreateDirectory("AddonPackages/A.B.1");
        Directory.CreateDirectory("AddonPackages/C.D.2");
        Load();
        Assert.Equal(J("{'result':['A.B.1','C.D.2']}"), Back(Exec("/packages")));
    }

    /// <summary>
    /// Each package is checked in its newest installed version. A.B.1 resolves to A.B.2, which has
    /// meta.json, so it answers yes. C.D.1 resolves to C.D.3, which has none, so it answers no even
    /// though its own folder has one. An uninstalled package answers no.
    /// </summary>
    [Fact]
    public void J23_check_packages_looks_for_meta_json_in_the_newest_version()
    {
        Write("AddonPackages/A.B.2/meta.json", "{}");
        Directory.CreateDirectory("AddonPackages/A.B.1");
        Write("AddonPackages/C.D.1/meta.json", "{}");
        Directory.CreateDirectory("AddonPackages/C.D.3");
        Load();
        Assert.Equal(J("{'result':{'A.B.1':'yes','C.D.1':'no','X.Y.1':'no'}}"), Back(Exec("/check-packages", "{'packages':['A.B.1','C.D.1','X.Y.1']}")));
    }

    [Fact]
    public void J24_scenes_lists_a_packages_saved_scenes_and_refuses_other_folders()
    {
        // Only .json files under the package's Saves folder are listed, at any depth, with
        // backslash paths. note.txt is left out.
        Write("AddonPackages/A.B.1/Saves/scene/one.json", "{}");
        Write("AddonPackages/A.B.1/Saves/deep/er/two.json", "{}");
        Write("AddonPackages/A.B.1/Saves/note.txt", "");
        Load();
        Assert.Equal(J(@"{'result':['AddonPackages\\A.B.1\\Saves\\deep\\er\\two.json','AddonPackages\\A.B.1\\Saves\\scene\\one.json']}"),
            Back(Exec("/scenes", "{'package':'A.B.1'}")));
        // Relative parts and paths with separators must not reach outside the package list, so
        // each answers an empty result.
        foreach (var folder in new[] { "..", ".", "A.B.1/Saves", @"A.B.1\\Saves" })
            Assert.Equal(J("{'result':[]}"), Back(Exec("/scenes", "{'package':'" + folder + "'}")));
    }

    /// <summary>
    /// A scene's atom entries are answered with id, on and type only, with their storables dropped.
    /// An unreadable file logs an error instead.
    /// </summary>
    [Fact]
    public void J25_scene_lists_the_atoms_of_a_scene_file_and_logs_an_unreadable_one()
    {
        Write("Saves/scene/s.json", "{'atoms':[{'id':'p','on':'true','type':'Person','storables':[]}]}");
        Load();
        Assert.Equal(J("{'result':{'atoms':[{'id':'p','on':'true','type':'Person'}]}}"), Back(Exec("/scene", @"{'scene':'Saves\\scene\\s.json'}")));
        Exec("/scene", "{'scene':'missing.json'}");
        Assert.Contains(Shown, s => s.StartsWith("error: Failed to read the scene"));
    }

    /// <summary>
    /// Atoms that are off, and those of type WindowCamera, PlayerNavigationPanel, AudioSource or
    /// CollisionTrigger, are left out. A Person gets a gender from its character, so Male 1 gives
    /// Male.
    /// </summary>
    [Fact]
    public void J26_motion_scene_lists_the_players_atoms_that_are_on()
    {
        Load("{'id':'p','type':'Person','storables':[{'id':'geometry','character':'Male 1'}]},{'id':'off','type':'Person','on':'false'}," +
            "{'id':'cam','type':'WindowCamera'},{'id':'nav','type':'PlayerNavigationPanel'},{'id':'snd','type':'AudioSource'}," +
            "{'id':'trg','type':'CollisionTrigger'},{'id':'box','type':'Cube'}");
        Assert.Equal(J("{'result':{'atoms':[{'uid':'p','type':'Person','gender':'Male'},{'uid':'box','type':'Cube'}]}}"), Back(Exec("/motion-scene")));
    }

    [Fact]
    public void J27_web_open_url_sends_a_puppet_web_panel_to_the_url()
    {
        Load();
        // isMe makes the web panel one this user controls.
        Chat("{'uid':'w','type':'WebPanel','isMe':true}");
        Exec("/web-open-url", "{'uid':'w','url':'https://example.org/page'}");
        // The URL is read back from the Browser component on the panel's BrowserGUI storable.
        Assert.Equal("https://example.org/page", Atom("w").GetStorableByID("BrowserGUI").GetComponent<Browser>().Url);
    }

    [Fact]
    public void J28_set_atom_info_sets_collision()
    {
        // The value '0' turns collision off and '1' turns it back on.
        Load("{'id':'x','type':'Person'}");
        Exec("/set-atom-info", "{'uid':'x','values':{'collisionEnabled':'0'}}");
        Assert.False(Atom("x").collisionEnabled);
        Exec("/set-atom-info", "{'uid':'x','values':{'collisionEnabled':'1'}}");
        Assert.True(Atom("x").collisionEnabled);
    }

    [Fact]
    public void J29_playing_config_hides_and_shows_the_names()
    {
        Load();
        BobAndEve();
        // hideNames true removes every label, and false brings back the labels of both avatars.
        Exec("/playing-config", "{'hideNames':true}");
        Assert.Empty(Labels());
        Exec("/playing-config", "{'hideNames':false}");
        Assert.Equal(new[] { "@bob_a1", "@eve_p" }, Labels());
    }

    /// <summary>
    /// Invalid JSON answers an error whose message begins with JSON:. /reload without a body fails
    /// on a null reference, and that message is answered as the error.
    /// </summary>
    [Fact]
    public void J30_a_throwing_handler_answers_an_error_and_an_unknown_route_nothing()
    {
        Load();
        Assert.StartsWith(J("{'error':'JSON: "), Back(Exec("/scenes", "not json")));
        Assert.Equal(J("{'error':'Object reference not set to an instance of an object'}"), Back(Exec("/reload")));
        var calls = Page("miraTraBack").Count;
        // An unknown route sends no answer, so the page's back-call count stays the same.
        Exec("/nowhere");
        Assert.Equal(calls, Page("miraTraBack").Count);
    }
}
