/*
 * Builds request data. EncodeQuery joins key=value pairs with "&", escaping each value, and
 * GenContext bundles environment, context, version and the latest stored user data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

namespace MiraTra
{
    public static class Utils
    {
        public static string EncodeQuery(Dictionary<string, JSONNode> parameters)
        {
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, JSONNode> p in parameters)
            {
                // Keys are not escaped. Values use their JSON text, so a string keeps its quotes:
                // "a b" becomes %22a%20b%22.
                pairs.Add(p.Key + "=" + Uri.EscapeDataString(p.Value.ToString()));
            }
            return string.Join("&", pairs.ToArray());
        }

        public static JSONClass GenContext()
        {
            JSONClass ctx = new JSONClass();
            ctx["env"] = "vam";
            ctx["ctx"] = Const.Ctx;
            ctx["ver"] = Const.Ver;
            // The stored user data is added as a string, not parsed.
            ctx["local"] = FM.ReadUserData();
            return ctx;
        }
    }
}
