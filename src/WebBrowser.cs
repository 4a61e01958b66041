/*
 * Holds the single embedded Browser taken from a VRWebBrowser and carries calls in both
 * directions. Inject stores the browser and Register exposes a "gameExec" function to the page,
 * while CallFunction invokes page functions and logs rejected promises. Destroy drops the
 * reference, after which NoBrowser is true again.
 */
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;
using System;

namespace MiraTra
{
    public static class WebBrowser
    {
        private static Browser browser;
        public static bool NoBrowser { get => browser == null; }
        public static void Inject(VRWebBrowser webBrowser)
        {
            browser = webBrowser.GetComponent<Browser>();
            // Register must follow the assignment, since it registers on the stored browser.
            Register();
        }

        public static void Register() {
            // The page calls gameExec with a method name, a parameter string and a call id. Any
            // exception thrown by MyServer.Go is sent back to the page under the same id through
            // WebUtils.BackError.
            browser.RegisterFunction("gameExec", (args) =>
            {
                string method = (string)args[0].Value;
                string param = (string)args[1].Value;
                string id = (string)args[2].Value;

                try
                {
                    MyServer.Go(method, param, id);
                } catch (Exception e)
                {
                    WebUtils.BackError(id, e.Message);
                }
            });
        }

        public static void CallFunction(string name, params JSONNode[] arguments)
        {
            // The promise result is read but not used; only a rejection produces a log entry.
            browser.CallFunction(name, arguments)
            .Then(x =>
            {
                //this is basically a no-op but it might log an error if things are very broken
                string xvalue = (string)x.Value;
                if (xvalue.Length == 0)
                {
                }

            }).Catch(y =>
            {
                //promises are the *only* place exceptions are reported NOW
                SuperController.LogError($"Catch2q {y}");
            });
        }

        public static void Destroy()
        {
            // Only the reference is cleared; nothing is unregistered from the page.
            browser = null;
        }

    }
}
