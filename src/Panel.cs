/*
 * Manages the world-space web panel atom that hosts the chat page, and a launch button attached to
 * the main HUD. Init creates a panel atom, or reuses one with the fixed uid, places it in front of
 * the camera, parents it to the camera rig, hooks the browser, and then loads a URL built from a
 * path plus an encoded payload and context. The launch button shows or hides the panel, or calls
 * SceneReady when there is no panel. PanelUtils hides the panel by moving it 10 units down instead
 * of deactivating it, and RemoveWebBrowser and OnDestroy tear everything down.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

namespace MiraTra
{
    public class Panel
    {
        /// <summary>
        /// This stays null until Init finds or creates the panel atom, and RemoveWebBrowser sets it
        /// back to null. The launch button uses it to decide whether to toggle the panel or call
        /// SceneReady.
        /// </summary>
        private Atom _webBrowserAtom;
        public VRWebBrowser _webBrowser;

        private GameObject _subtitlesTxtGO;
        private Text _subtitlesTxt;

        private Canvas launchButtonCanvas;
        private Canvas topScreenLaunchButtonCanvas;
        private UIDynamicButton vamUILaunchButton;
        private UIDynamicButton vamTopMenuLaunchButton;
        private GameObject moreOptionsGameObject;
        private Button vamSceneBrowserButton;

        /// <summary>
        /// Init is a coroutine because adding an atom takes several frames. Once the atom is
        /// cached, later calls skip setup and only change the URL.
        /// </summary>
        public IEnumerator Init(string path = "chats/search", JSONClass payload = null)
        {
            if (payload == null) payload = new JSONClass();
            string uid = "MCWebBrowser";
            if (_webBrowserAtom == null) {
                if (SuperController.singleton.GetAtomByUid(uid) == null) {
                    var ie = SuperController.singleton.AddAtomByType("WebPanelEmissive", uid, true, false, false);
                    // Each step of AddAtomByType is passed through, so the atom exists before the
                    // lookup below.
                    while (ie.MoveNext()) {
                        yield return ie.Current;
                    }
                }
                _webBrowserAtom = SuperController.singleton.GetAtomByUid(uid);
                // If the atom still cannot be found after spawning, Init stops with an exception
                // instead of going on with a null browser.
                if (_webBrowserAtom == null) throw new System.NullReferenceException("_webBrowserAtom did not spawn");
                _webBrowser = _webBrowserAtom.GetStorableByID("BrowserGUI") as VRWebBrowser;
                PanelUtils.RePositionWebBrowser(_webBrowserAtom);
                WebBrowser.Inject(_webBrowser);
            }
            
            try
            {
                var domain = "https://chat-app.example/";
                // The page receives the caller's payload, or an empty object by default, together
                // with the current context, both encoded into the query string.
                var url = domain + path + "?" + Utils.EncodeQuery(new Dictionary<string, JSONNode> {
                    { "payload", payload },
                    { "context", Utils.GenContext() }
                });
                _webBrowser.url = url;
            }
            catch (System.Exception e1) {
                // Only the message is logged, and the panel stays on whatever page it already had.
                SuperController.LogError("eee: " + e1.Message);
            }
        }

        public void Check()
        {
            if (_webBrowser != null) {
            }
        }

        void _refreshCtx()
        {
            if (Globals.mvrScript != null) {
                Const.Ctx = Globals.mvrScript.getCtx();
            }
        }

        public void RemoveWebBrowser()
        {
            // The fields are cleared so that the next Init builds a fresh atom. WebBrowser.Destroy
            // runs before the atom is removed.
            if (_webBrowserAtom != null) {
                _webBrowser = null;
                WebBrowser.Destroy();
                SuperController.singleton.RemoveAtom(_webBrowserAtom);
                _webBrowserAtom = null;            
            }
        }

        public void CreateVAMUILaunchButton()
        {
            // The HUD objects are found by fixed hierarchy paths. The scene browser button is kept
            // for RePositionLaunchButton.
            var uiButton = SuperController.singleton.mainHUD.Find("LowerHUDPivot/LowerHUDFlip/Scene Control Canvas/Toolbar/AutoLayoutArea/ButtonOpenSceneFullDialog");
            vamSceneBrowserButton = uiButton.GetComponent<Button>();
            var clickForOptionsTransform = SuperController.singleton.mainHUD.Find("LowerHUDPivot/LowerHUDFlip/Scene Control Canvas/Panel/ClickForMoreOptions/OtherOptionsPopup");
            moreOptionsGameObject = clickForOptionsTransform.gameObject;

            var obj = new GameObject();
            launchButtonCanvas = obj.AddComponent<Canvas>();
            launchButtonCanvas.renderMode = RenderMode.WorldSpace;
            launchButtonCanvas.pixelPerfect = false;
            // Using the HUD's layer and parenting to the HUD make the button render and move with
            // the rest of the HUD.
            obj.layer = SuperController.singleton.mainHUD.gameObject.layer;
            launchButtonCanvas.transform.SetParent(SuperController.singleton.mainHUD, false);
            var canvasScaler = obj.AddComponent<CanvasScaler>();
            canvasScaler.scaleFactor = 100f;
            canvasScaler.dynamicPixelsPerUnit = 1f;
            obj.AddComponent<GraphicRaycaster>();
            vamUILaunchButton = UI.CreateUIButton(launchButtonCanvas.gameObject, 60, 36, "MiraTra", 20, 0, 0, AnchorPresets.none);
            vamUILaunchButton.buttonColor = Color.black;
            vamUILaunchButton.textColor = Color.white;

            // When there is no panel, a click starts the scene instead. Otherwise it flips _on,
            // which starts as true to match the panel being visible after Init.
            vamUILaunchButton.button.onClick.AddListener((() =>
            {
                if (_webBrowserAtom == null) {
                    Globals.app.SceneReady();
                    return;
                }
                _on = !_on;
                PanelUtils.On(_webBrowserAtom, _on);
            }));
            vamUILaunchButton.button.gameObject.AddComponent<LaunchButtonPointerEnterExitHelp>();
            SuperController.singleton.AddCanvas(launchButtonCanvas);
            // A local scale of 0.001 makes the 60 by 36 button measure 0.06 by 0.036 units
            // relative to the HUD.
            launchButtonCanvas.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
            RePositionLaunchButton();            
            // In VR the button is turned 180 degrees to face the viewer, tilted 32 degrees, and
            // nudged to sit against the VR HUD. On desktop it is only turned.
            if (Globals.isVREnabled) {
                launchButtonCanvas.transform.localEulerAngles = new Vector3(32, 180, 0);
                launchButtonCanvas.transform.Translate(new Vector3(0, -0.01f, -0.039f));
            }
            else {
                launchButtonCanvas.transform.localEulerAngles = new Vector3(0, 180, 0);
            }
        }

        public void RePositionLaunchButton()
        {
            // This re-enables the scene browser button and the canvas and puts the canvas back at
            // its fixed offset on the HUD.
            vamSceneBrowserButton.interactable = true;
            launchButtonCanvas.gameObject.SetActive(true);
            launchButtonCanvas.transform.localPosition = new Vector3(0.3f, -0.16f, 0.0f);            
        }

        public void OnDestroy()
        {
            try {
                if (SuperController.singleton != null) {
                    // The canvases are unregistered from SuperController before they are detached
                    // and destroyed. Any error is logged so teardown does not throw.
                    if (launchButtonCanvas != null) SuperController.singleton.RemoveCanvas(launchButtonCanvas);
                    if (topScreenLaunchButtonCanvas != null) SuperController.singleton.RemoveCanvas(topScreenLaunchButtonCanvas);
                }

                if (launchButtonCanvas != null) launchButtonCanvas.transform.SetParent(null, false);
                if (launchButtonCanvas?.gameObject != null) UnityEngine.Object.Destroy(launchButtonCanvas.gameObject);
                if (_webBrowserAtom != null) _webBrowserAtom.Remove();
            }
            catch (System.Exception e) {
                SuperController.LogError(string.Format("{0}.{1}: {2}", "Panel", "OnDestroy", e));
            }
        }

        #region Helper
        Stopwatch sw = Stopwatch.StartNew();
        bool _on = true;
        #endregion
    }

    public static class PanelUtils
    {
        public static void RePositionWebBrowser(Atom atom)
        {
            var fc = atom.GetStorableByID("control") as FreeControllerV3;
            var car = SuperController.singleton.GetAtomByUid("[CameraRig]");
            var t = SuperController.singleton.centerCameraTarget.transform;
            
            // The panel takes the camera target's rotation and is then spun 180 degrees about
            // world Y so its face points back toward the viewer.
            fc.transform.rotation = t.rotation;
            fc.transform.Rotate(0f, 180f, 0f, Space.World);
            fc.transform.position = t.position;
            // The offset is applied along world axes, not the camera's axes. For example, a camera
            // at (0, 1.6, 0) puts the panel at (0.4, 1.6, -1).
            fc.transform.Translate(new Vector3(0.4f, 0f, -1f), Space.World);
            
            var set = atom.GetStorableByID("scale") as SetTransformScale;
            set.SetFloatParamValue("scale", 0.4f);
            
            // Parenting to the camera rig keeps the panel in the same place relative to the player
            // when the rig moves.
            atom.SetParentAtom(car);
        }

        public static void On(Atom atom, bool on)
        {
            var fc = atom.GetStorableByID("control") as FreeControllerV3;
            // Showing the panel reruns the full placement, so it reappears in front of the current
            // view and not where it was hidden.
            if (on) {
                RePositionWebBrowser(atom);
            }
            else {
                fc.transform.Translate(new Vector3(0f, -10f, 0f), Space.World);
            }
        }
    }
    
}
