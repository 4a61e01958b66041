/*
 * Connects the plugin to the host's SuperController as a Unity MonoBehaviour. GoInit stores the
 * instance in Globals, records whether XR is enabled, adds the UI launch button, initializes the
 * station and subscribes to scene-loaded events. Each scene load clears the station labels and
 * starts the panel coroutine on one of two pages. A pending motionJn, or the presence of the lobby
 * atom, opens the motion page; otherwise the search page opens. FixedUpdate refreshes the labels
 * on every physics step, and OnDestroy tears down the station and panel and unsubscribes.
 */
using System;
using SimpleJSON;
using UnityEngine;
using UnityEngine.XR;
using ZenFulcrum.EmbeddedBrowser;
using MVR.FileManagement;
using System.Diagnostics;


namespace MiraTra
{
    public class App: MonoBehaviour
    {
        private System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
        public Station station = new Station();
        public Puppet puppet = new Puppet();
        public Panel _panel = new Panel();

        private SuperController.OnSceneLoaded sceneLoadedHandle;

        /// <summary>
        /// SceneReady consumes this once and resets it to null, so later scene loads fall back to
        /// the lobby or search choice.
        /// </summary>
        public SimpleJSON.JSONNode motionJn = null; // json of the motion to run, if appliable

        public void GoInit()
        {
            Globals.app = this;
            // enable VR support if available
            if (XRSettings.enabled) Globals.isVREnabled = true;
            else Globals.isVREnabled = false;

            _panel.CreateVAMUILaunchButton();

            // initialize the station module
            station.Init();

            try
            {
                // handle scene loaded:
                sceneLoadedHandle = new SuperController.OnSceneLoaded(OnSceneLoaded);
                // The delegate is kept in a field so that OnDestroy can remove this same instance.
                SuperController.singleton.onSceneLoadedHandlers += sceneLoadedHandle;
            }
            catch (Exception e)
            {
                SuperController.LogError(string.Format("{0}.{1}: {2}", nameof(MiraTra), nameof(GoInit), e));
            }
        }

        protected void FixedUpdate()
        {
            try
            {
                // Exceptions are logged here rather than propagated, because this runs on every
                // physics step.
                station.label.UpdateLabels();
            }
            catch (Exception e) { SuperController.LogError("Exception caught: " + e); }
        }

        private void OnSceneLoaded()
        {
            SceneReady();
        }

        public void SceneReady()
        {
            // Labels from the previous scene are cleared before the panel is rebuilt.
            station.label.RemoveLabels();

            if (motionJn == null)
            {
                // the lobby atom is initially activated with the persistent:false,
                // so we can use this flag to determine first load.
                Boolean firstLoad = SuperController.singleton.GetAtomByUid("_MCLobby") != null;
                // also, this assumes that users will not place custom atoms that are per-session.
                if (firstLoad)
                {
                    JSONClass json = new JSONClass();
                    json["motion"] = Scene.GenLobby();
                    // For example, when the lobby atom exists, the panel opens "chats/motion" with
                    // {"motion": the generated lobby}.
                    SuperController.singleton.StartCoroutine(_panel.Init("chats/motion", json));
                } else
                {
                    SuperController.singleton.StartCoroutine(_panel.Init("chats/search", null));
                }
            } else
            {
                JSONClass json = new JSONClass();
                // motionJn is cleared before the coroutine starts, so the next scene load does not
                // replay it.
                json["motion"] = motionJn;
                // reset our own motion:
                motionJn = null;
                SuperController.singleton.StartCoroutine(_panel.Init("chats/motion", json));
            }
        }

        public void MiraTraSend(string json)
        {
            // The string is passed as the only argument to the page's JavaScript function
            // miraTraSend.
            WebBrowser.CallFunction("miraTraSend", new ZenFulcrum.EmbeddedBrowser.JSONNode[] { json });
        }

        public void OnDestroy()
        {
            try
            {
                if(station != null)
                    station.OnDestroy();
                if(_panel != null)
                    _panel.OnDestroy();

                // remove listeners on script destructor:
                SuperController.singleton.onSceneLoadedHandlers -= sceneLoadedHandle;
                // DontRequireReceiver lets the broadcast succeed even when no object handles the
                // message.
                SuperController.singleton.BroadcastMessage(
                    "OnActionsProviderDestroyed", this, SendMessageOptions.DontRequireReceiver);
            }
            catch (Exception e)
            {
                SuperController.LogError(string.Format("{0}.{1}: {2}", nameof(MiraTra), nameof(OnDestroy), e));
            }
        }
    }
}
