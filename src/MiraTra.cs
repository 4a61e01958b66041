/*
 * Init sets up one scene-wide app object carrying a UnityMainThreadDispatcher and the App
 * component, and records the script and its manager in Globals. A later instance writes itself
 * into Globals only when that slot is empty, and OnDestroy empties it, so the next instance's Init
 * can take over. getCtx reports "1" or "2" from the Is1 toggle, which _debug creates together with
 * a Local toggle.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

using System.Collections;
using System;
using System.Collections.Generic;

using MVR.FileManagement;
using SimpleJSON;
using MVR.FileManagementSecure;

namespace MiraTra
{
    public class MiraTra : MVRScript
    {
        /// <summary>
        /// Stays null until _debug runs, a case getCtx handles.
        /// </summary>
        private JSONStorableBool _enablePanelJSON;
        private JSONStorableBool _is1JSON;
        private JSONStorableBool _localJSON;

        public GameObject appGO;
        public App app;
        public JSONStorableString TcpPortJSON;
        public JSONStorableString ServerPortJSON;

        private Canvas mainCanvas;
        private CanvasScaler mainCanvasScalar;

        public override void Init()
        {
            // A single app object is kept per scene; a second instance of the script returns here
            // and takes over the globals only when the earlier script was destroyed.
            var same = GameObject.Find(Const.AppName);

            if (same != null) {
                if (Globals.mvrScript == null) {
                    Globals.mvrScript = this;
                    Globals.manager = manager;
                }
                return;
            }

            // Globals are assigned before the app object is built, so they are already set when
            // GoInit runs.
            Globals.mvrScript = this;
            Globals.manager = manager;
            
            // The new object carries the same name the lookup above searches for, so while it
            // exists every later Init takes the early-return branch.
            appGO = new GameObject(Const.AppName);
            appGO.AddComponent<UnityMainThreadDispatcher>();
            app = appGO.AddComponent<App>();
            app.GoInit();
        }

        public void Start()
        {
        }
        
        /// <summary>
        /// Adds two persisted text fields, TcpPort defaulting to "11000" and ServerPort to "11010";
        /// an InputField bound to each field's text makes the value editable.
        /// </summary>
        private void _createPortJSON() {
            TcpPortJSON = new JSONStorableString("TcpPort", "11000");
            RegisterString(TcpPortJSON);
            UIDynamicTextField TcpPortUI = CreateTextField(TcpPortJSON, true);
            TcpPortUI.height = 20f;
            InputField ci = TcpPortUI.gameObject.AddComponent<InputField>();
            ci.textComponent = TcpPortUI.UItext;
            TcpPortJSON.inputField = ci;

            ServerPortJSON = new JSONStorableString("ServerPort", "11010");
            RegisterString(ServerPortJSON);

            UIDynamicTextField ServerPortUI = CreateTextField(ServerPortJSON, true);
            ServerPortUI.height = 20f;
            InputField cj = ServerPortUI.gameObject.AddComponent<InputField>();
            cj.textComponent = ServerPortUI.UItext;
            ServerPortJSON.inputField = cj;
        }

        public void OnDestroy()
        {
            try
            {
                // Clearing the slot lets the next instance's Init, which finds the app object
                // already present, take over Globals.
                Globals.mvrScript = null;
            }
            catch (Exception e)
            {
                SuperController.LogError($"{nameof(MiraTra)}.{nameof(OnDestroy)}: {e}");
            }
        }

        public string getCtx()
        {
            // Without the toggle the context is "1", the same as the toggle's default of true; a
            // false toggle gives "2".
            if (_is1JSON == null) return "1";
            return _is1JSON.val ? "1" : "2";
        }
        private void _debug() {
            // The callback is empty; getCtx reads the value only when called.
            _is1JSON = new JSONStorableBool("Is1", true, (val) =>
            {
            });
            RegisterBool(_is1JSON);
            CreateToggle(_is1JSON, false);

            // Turning on the Local toggle (the callback is also run when it is turned off) sends
            // the saved avatar file's text to the page's miraTraPromise; read errors are only
            // logged.
            _localJSON = new JSONStorableBool("Local", false, (val) =>
            {
                try
                {
                    var local = FileManagerSecure.ReadAllText(@"Saves\scene\Avatar.json");
                    WebBrowser.CallFunction("miraTraPromise", local);
                } catch (Exception e)
                {
                    SuperController.LogError("llooo: " + e.Message);
                }
            });
            RegisterBool(_localJSON);
            CreateToggle(_localJSON, false);
        }

        /// <summary>
        /// Yields null once, so when run as a coroutine it ends on the next frame without doing any
        /// work.
        /// </summary>
        public IEnumerator ThisWillBeExecutedOnTheMainThread()
        {
            yield return null;
        }
    }
}
