/*
 * Holds the chat state that decides whether syncing is on, and ties together name tags, data
 * collection and a background sync loop. StationThread wakes every Const.UpdateInterval
 * milliseconds and calls StationSync.Sync(0) while a browser exists and GetOn is true. Sync
 * gathers each updater's data and passes it to the page's miraTraSync function. StationLabel
 * builds TextMesh name tags above each person's head and turns them toward the camera.
 */
using System.Collections.Generic;
using SimpleJSON;
using ZenFulcrum.EmbeddedBrowser;
using Object = UnityEngine.Object;

namespace MiraTra
{
    public class Station
    {
        /// <summary>
        /// Sync modes: 0 on each tick sends what changed since the last tick; ModeDiff, when the page
        /// asks for the whole state, sends all that changed since the atom was taken over.
        /// </summary>
        public const int ModeDiff = 1;

        private StationThread thread = new StationThread();
        public StationLabel label = new StationLabel();
        public ChatJN chat;

        public bool GetOn()
        {
            // GetOn controls the sync loop, label updates and MyServer's peer sync, so all of them
            // stop while the puppet is being created.
            return chat != null && !Globals.app.puppet.Creating;
        }

        public void Init()
        {
            thread.RunBack();
        }

        public void OnDestroy()
        {
            thread.OnDestroy();
        }

        public void SetChat(ChatJN chat_)
        {
            // A chat equal to the current one is ignored. This method does not assign the chat
            // field; the UpdateChat coroutine it starts is given the new chat.
            if (PuppetUtils.ChatEqual(chat, chat_)) return;
            SuperController.singleton.StartCoroutine(Globals.app.puppet.UpdateChat(chat_));
        }
    }

    public class StationLabel
    {
        /// <summary>
        /// The tags are keyed by atom uid. Dictionary.Add throws on a duplicate key, so ShowLabels
        /// clears the old tags first.
        /// </summary>
        Dictionary<string, UnityEngine.GameObject> labels = new Dictionary<string, UnityEngine.GameObject>();
        public bool hideNames = false;

        public void UpdateLabels()
        {
            if (!Globals.app.station.GetOn()) return;
            foreach (var kv in labels) {
                var o = kv.Value;
                var t = o.GetComponent<UnityEngine.TextMesh>();
                // The look target is the tag's position reflected through the camera, 2p minus c.
                // For example, p (0,1,0) and c (0,1,-2) give (0,1,2), pointing the text's forward
                // axis away from the camera so it reads the right way round.
                t.transform.LookAt(2 * t.transform.position - SuperController.singleton.centerCameraTarget.transform.position);
            }
        }

        public void RemoveLabels()
        {
            foreach (var kv in labels) {
                UnityEngine.Object.Destroy(kv.Value);
            }
            labels.Clear();
        }

        public void ShowLabelsSafe()
        {
            try {
                UnityMainThreadDispatcher.Instance().Enqueue(ShowLabelsEM());
            }
            catch (System.Exception e) {
                SuperController.LogError(string.Format("SetChat3a: {0}", e));
            }
        }

        public System.Collections.IEnumerator ShowLabelsEM()
        {
            ShowLabels();
            yield return null;
        }

        public void ShowLabels()
        {
            RemoveLabels();
            if (hideNames) return;
            var atoms = AtomUtils.GetAtoms(false, false, false, true, false);
            foreach (var a in atoms) {
                var hc = a.GetStorableByID("headControl") as FreeControllerV3;
                var o = new UnityEngine.GameObject("MiraTraLabel_" + a.uid);
                var text = o.AddComponent<UnityEngine.TextMesh>();
                // A uid such as "MC_abc" is shown as "@abc". A uid that is exactly "MC_", or lacks
                // the prefix, is shown unchanged.
                text.text = a.uid.StartsWith("MC_") && a.uid.Length > 3 ? "@" + a.uid.Substring(3) : a.uid;
                text.fontSize = 50;
                text.characterSize = 0.02f;
                text.color = UnityEngine.Color.white;
                var pos = hc.transform.position;
                // The tag sits 0.4 units above the head control and is parented to it, so it
                // follows the head.
                pos.y += 0.4f;
                text.transform.position = pos;
                text.transform.LookAt(2 * text.transform.position - SuperController.singleton.centerCameraTarget.transform.position);
                text.transform.SetParent(hc.transform);
                labels.Add(a.uid, o);
            }

        }
    }

    public class StationSync
    {
        public static JSONClass genData(int mode)
        {
            var j = new JSONClass();
            var ja = new JSONArray();
            var us = Globals.app.puppet.Updaters;
            foreach (var kv in us) {
                var o = kv.Value.genData(mode);
                if (o != null) ja.Add(o);
            }
            // When no updater has anything to report, this returns null and Sync sends nothing.
            if (ja.Count == 0) return null;
            j[Updater.Key.Updater] = ja;
            return j;
        }

        public static void Sync(int mode)
        {
            var data = genData(mode); 
            if (data == null) return;
            var jn = new SyncJN {
                info = data
            };
            var json = jn.toJSON().ToString();
            WebBrowser.CallFunction("miraTraSync", json);
        }

    }

    public class StationThread
    {
        private bool _looping = true;
        private System.Threading.Thread thread;

        public void RunBack()
        {
            thread = new System.Threading.Thread(Loop);
            thread.IsBackground = true;
            thread.Start();
        }

        public void OnDestroy()
        {
            _looping = false;
            if (thread != null) {
                thread.Abort();
            }
        }

        void Loop()
        {
            while (_looping) {
                DidUpdate();
                System.Threading.Thread.Sleep(Const.UpdateInterval);
            }
        }

        public void DidUpdate()
        {
            var my = Globals.app.station;
            if (my == null) return;
            // Syncing is skipped while there is no browser or the station is off. Exceptions are
            // logged so the background loop keeps running.
            if (WebBrowser.NoBrowser) return;
            if (!my.GetOn()) return;
            try {
                StationSync.Sync(0);
            }
            catch (System.Exception e) {
                SuperController.LogError("Sync caught: " + e);
            }
        }
    }
}
