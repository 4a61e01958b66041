/*
 * Sends results and errors back to the page by calling its "miraTraBack" function with a call id
 * and a JSON text. GenResult and GenError wrap the payload under a single "result" or "error" key.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

using MVR.FileManagement;
using ZenFulcrum.EmbeddedBrowser;
using SimpleJSON;

namespace MiraTra
{
    public static class WebUtils
    {
        public const string MiraTraBack = "miraTraBack";

        public static void BackResult(string id, SimpleJSON.JSONNode result)
        {
            // The wrapper is serialized with ToString, so the page receives the id and a JSON
            // string.
            WebBrowser.CallFunction(MiraTraBack, id, GenResult(result).ToString());
        }

        public static void BackError(string id, string error)
        {
            // For id "7" and error "bad", the page receives "7" and the text of an object whose
            // only key, error, holds "bad".
            WebBrowser.CallFunction(MiraTraBack, id, GenError(error).ToString());
        }

        public static JSONClass GenResult(SimpleJSON.JSONNode result)
        {
            JSONClass jresult = new SimpleJSON.JSONClass();
            jresult["result"] = result;
            return jresult;
        }

        public static JSONClass GenError(string error)
        {
            JSONClass jerror = new SimpleJSON.JSONClass();
            jerror["error"] = error;
            return jerror;
        }
    }
}
