/*
 * Routes each request from the embedded web page, chosen by its path string, to a handler that
 * changes the shared state in Globals.app, works on scene atoms or files, or answers the page
 * through WebUtils under the request id. The body string is parsed as JSON once, and each handler
 * reads only the fields it needs. Work that touches scene objects or needs a coroutine is queued
 * onto Unity's main thread through UnityMainThreadDispatcher. Motion state follows a fixed order:
 * Create, Join or CreateLocal store motionJn, a cancel clears it, and UpdateMotion fails until one
 * of the first three has run.
 */
using System.Collections.Generic;
using SimpleJSON;
using MVR.FileManagementSecure;

namespace MiraTra
{
    public class MyServer
    {
        /// <summary>
        /// Unknown paths match no case and are ignored with no reply. Only handlers given the id
        /// answer the page; the rest never reply, whether they succeed or not.
        /// </summary>
        public static void Go(string path, string bodyStr, string id)
        {
            var body = JSON.Parse(bodyStr);
            switch (path)
            {
                case GameType.Start:
                    _Start();
                    break;
                case GameType.Chat:
                case GameType.Rtc:
                    _Chat(body);
                    break;
                case GameType.Create:
                case GameType.Join:
                    _CreateOrJoin(body);
                    break;
                case GameType.CreateCancel:
                case GameType.JoinCancel:
                    _Cancel();
                    break;
                case GameType.Reload:
                    _Reload(body);
                    break;
                case GameType.UpdateSync:
                    _UpdateSync(body);
                    break;
                case GameType.UpdateMotion:
                    _UpdateMotion(body, id);
                    break;
                case GameType.Hub:
                    _Hub(body);
                    break;
                case "/hub-info":
                    _HubInfo(body, id);
                    break;
                case GameType.OpenUrl:
                    _OpenUrl(body);
                    break;
                case GameType.UserData:
                    _UserData(body);
                    break;
                case GameType.AskInit:
                    _AskInit();
                    break;
                case GameType.Sync:
                    _Sync(body);
                    break;
                case GameType.Received:
                    _Received(body);
                    break;
                case GameType.CreateLocal:
                    _CreateLocal(body);
                    break;
                case GameType.Packages:
                    _Packages(id);
                    break;
                case GameType.CheckPackages:
                    _CheckPackages(body, id);
                    break;
                case GameType.Scenes:
                    _Scenes(body, id);
                    break;
                case GameType.Scene:
                    _Scene(body, id);
                    break;
                case GameType.MotionScene:
                    _MotionScene(id);
                    break;
                case GameType.WebOpenUrl:
                    _WebOpenUrl(body);
                    break;
                case GameType.SetAtomInfo:
                    _SetAtomInfo(body);
                    break;
                case GameType.PlayingConfig:
                    _PlayingConfig(body);
                    break;
            }
        }

        private static void _Start()
        {
            Globals.app._panel.RemoveWebBrowser();
            Globals.app.SceneReady();
        }

        private static void _Chat(JSONNode body)
        {
            var j = CreateChatJN.genJN(body);
            Globals.app.station.SetChat(j.chat);
        }

        private static void _CreateOrJoin(JSONNode body)
        {
            Globals.app.motionJn = body;
        }

        private static void _Cancel()
        {
            Globals.app.motionJn = null;
        }

        private static void _Reload(JSONNode body)
        {
            // The chatter object is turned into atom entries whose uids are matched against the
            // puppet's updaters.
            var j = ChatterJN.genJN(body["chatter"].AsObject);
            var forced = body["forced"].AsBool; 
            var us = Globals.app.puppet.Updaters;
            foreach (var a in j.atoms)
            {
                var uid = a.getUid();
                // Atoms the puppet has no updater for are skipped.
                if (!us.ContainsKey(uid)) continue;
                var u = us[uid];
                // An updater that is already applied is left alone unless the request is forced.
                // The applied flag stores the result of ApplyAtomConfig, so an apply that returns
                // false is tried again on the next reload.
                if (u.applied && !forced) continue;
                var atom = SuperController.singleton.GetAtomByUid(uid);
                u.applied = PuppetUtils.ApplyAtomConfig(a, atom, true);
            }
        }

        private static void _UpdateSync(JSONNode body)
        {
            var tick = body["tick"].AsInt;
            // StationThread.Loop passes this value to Thread.Sleep as milliseconds. For example, a
            // tick of 50 runs one sync about every 50 ms plus the time the sync itself takes.
            Const.UpdateInterval = tick;
        }

        private static void _UpdateMotion(JSONNode body, string id)
        {
            // UpdateMotion patches an existing motion, so it needs an earlier Create, Join or
            // CreateLocal to have set motionJn.
            if (Globals.app.motionJn == null) {
                WebUtils.BackError(id, "no motion");
                return;
            }
            var o = body.AsObject;
            // This is a shallow merge. Keys in the body overwrite the same keys in motionJn, and
            // keys the body leaves out keep their old values.
            foreach (var k in o.Keys) {
                Globals.app.motionJn[k] = o[k];
            }
            WebUtils.BackResult(id, new JSONClass());
        }
        
        private static void _Hub(JSONNode body)
        {
            var a = HubJN.genJN(body);
            // OpenDetail is a coroutine, so the hub browser is opened on the main thread by the
            // dispatcher.
            UnityMainThreadDispatcher.Instance().Enqueue(OpenDetail(a.idx, a.isPkg));
        }

        private static void _HubInfo(JSONNode body, string id)
        {
            HubInfo(body["url"], id);
        }

        private static void _OpenUrl(JSONNode body)
        {
            // An exception from OpenURL is logged and not rethrown, so the page gets no error
            // back.
            try {
                UnityEngine.Application.OpenURL(body["url"]);
            }
            catch (System.Exception e) {
                SuperController.LogError(string.Format("Failed to open url: {0}", e));
            }
        }

        private static void _UserData(JSONNode body)
        {
            var a = body["data"];
            // A request without a data field writes nothing.
            if (a == null) return;
            try {
                FM.CreateMiraTraFolders();
                // The file is written only when the incoming data differs from what ReadUserData
                // returns, so repeated identical requests cause no disk writes.
                if (!a.Equals(FM.ReadUserData())) {
                    FM.WriteUserData(a.ToString());
                }
            }
            catch (System.Exception e) {
                SuperController.LogError(string.Format("ccc3: {0}", e));
            }
        }

        private static void _Sync(JSONNode body)
        {
            // Peer sync is dropped while the station is off, that is, with no chat or while the
            // puppet is still being created.
            if (!Globals.app.station.GetOn()) return;
            // The body is parsed on the calling thread, and only applying it to the updaters is
            // deferred to the main thread.
            var jn = SyncPeerJN.genJN(body);
            UnityMainThreadDispatcher.Instance().Enqueue(() => {
                UpdaterSync.AfterSyncPeer(jn);
            });
        }

        private static void _Received(JSONNode body)
        {
            var data = body["data"];
            var metadata = data["metadata"];
            // The event name becomes part of a Unity message name. For example, event "greet" is
            // broadcast as "MiraTraReceived_greet".
            var @event = metadata["event"].Value;
            UnityMainThreadDispatcher.Instance().Enqueue(() => {
                // The whole data node is sent as a JSON string. DontRequireReceiver means a
                // broadcast that no component handles raises no error.
                SuperController.singleton.BroadcastMessage("MiraTraReceived_" + @event, data.ToString(), UnityEngine.SendMessageOptions.DontRequireReceiver);
            });
        }

        /// <summary>
        /// This does the work of Start and Create in one request: it removes the panel, stores the
        /// motion, and then marks the scene ready, in that order.
        /// </summary>
        private static void _CreateLocal(JSONNode body)
        {
            Globals.app._panel.RemoveWebBrowser();
            Globals.app.motionJn = body;
            Globals.app.SceneReady();
        }

        private static void _Packages(string id)
        {
            var arr = new JSONArray();
            FM.AllPackageNames().ForEach(p => arr.Add(p));
            WebUtils.BackResult(id, arr);
        }

        private static void _CheckPackages(JSONNode body, string id)
        {
            var j = new JSONClass();
            // The reply maps each requested package name to "yes" or "no", depending on whether
            // the latest VAR of that package has a meta.json. A name given twice becomes a single
            // key.
            foreach (JSONNode _p in body["packages"].AsArray) {
                var p = _p.Value;
                var metaPath = FM.GetLatestVARPath(p + ":/meta.json");
                var exists = FileManagerSecure.FileExists(metaPath, false);
                j[p] = exists ? "yes" : "no";
            }
            WebUtils.BackResult(id, j);
        }

        private static void _Scenes(JSONNode body, string id)
        {
            var package = body["package"].Value;
            var arr = new JSONArray();
            // A name that fails the folder check returns an empty array rather than an error, so
            // no path outside AddonPackages is scanned.
            if (IsPackageFolderName(package)) {
                FM.Scan("AddonPackages\\" + package + "\\Saves").ForEach(p => arr.Add(p));
            }
            WebUtils.BackResult(id, arr);
        }

        private static void _Scene(JSONNode body, string id)
        {
            var scene = body["scene"].Value;
            var j = new JSONClass();
            // The reply wraps what ReadAtoms returns for the scene under an "atoms" key.
            j["atoms"] = FM.ReadAtoms(scene);

            WebUtils.BackResult(id, j);
        }

        private static void _MotionScene(string id)
        {
            var j = Scene.GenPlayers();
            WebUtils.BackResult(id, j);
        }

        private static void _AskInit()
        {
            // The page asks for the full state, so this syncs in ModeDiff instead of the per-tick
            // mode 0.
            StationSync.Sync(Station.ModeDiff);
        }

        private static void _WebOpenUrl(JSONNode body)
        {
            var uid = body["uid"].Value;
            var url = body["url"].Value;
            var us = Globals.app.puppet.Updaters;
            var u = us.ContainsKey(uid) ? us[uid] : null;
            // The URL is set only when the updater, its web manager and its browser all exist;
            // otherwise the request does nothing.
            if (u != null && u.webManager != null && u.webManager.webBrowser != null) u.webManager.webBrowser.url = url;
        }

        private static void _SetAtomInfo(JSONNode body)
        {
            var uid = body["uid"].Value;
            var atom = SuperController.singleton.GetAtomByUid(uid);
            var o = body["values"].AsObject;
            // Of all the keys, only collisionEnabled is acted on. The value "1" turns collision
            // on, and any other value turns it off.
            foreach (var k in o.Keys) {
                if (k == "collisionEnabled") atom.collisionEnabled = o[k].Value == "1";
            }
        }

        private static void _PlayingConfig(JSONNode body)
        {
            var o = body.AsObject;
            foreach (var k in o.Keys) {
                // Only hideNames is read. The labels are then rebuilt, which shows or hides every
                // name tag on the main thread.
                if (k == "hideNames") {
                    var v = o[k].AsBool;
                    Globals.app.station.label.hideNames = v;
                    Globals.app.station.label.ShowLabelsSafe();
                }
            }
        }

        #region Helper

        /// <summary>
        /// This is written as a coroutine only so the dispatcher can run it. The hub call happens
        /// at its first step, and the following yield ends it.
        /// </summary>
        public static System.Collections.IEnumerator OpenDetail(string idx, bool isPackageName = false)
        {
            SuperController.singleton.hubBrowser.OpenDetail(idx, isPackageName);
            yield return null;
        }

        private static void HubInfo(string url, string id)
        {
            // Queuing the coroutine runs the web request on Unity's main thread.
            UnityMainThreadDispatcher.Instance().Enqueue(GetHubInfo(url, id));
        }

        public static System.Collections.IEnumerator GetHubInfo(string url, string id)
        {
            var request = UnityEngine.Networking.UnityWebRequest.Get(url);
            yield return request.SendWebRequest();
            // A network or HTTP failure answers with the error text. On success the raw response
            // body is sent back as the result.
            if (request.isNetworkError || request.isHttpError) WebUtils.BackError(id, request.error);
            else WebUtils.BackResult(id, request.downloadHandler.text);
        }

        private static bool IsPackageFolderName(string name)
        {
            // A name is rejected if it is null, "." or "..", or if it contains either slash. This
            // keeps it to a single folder segment, so "..\\x" or "a/b" cannot leave AddonPackages.
            if (name == null || name == "." || name == "..") return false;
            return name.IndexOfAny(new[] { '/', '\\' }) < 0;
        }
        #endregion
    }
}
