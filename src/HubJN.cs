/*
 * Reads the url, idx and isPkg fields of one JSON node into a new HubJN, with isPkg read as a
 * boolean.
 */
using SimpleJSON;

namespace MiraTra
{
    public class HubJN
    {
        public string url { get; set; }
        public string idx { get; set; }
        public bool isPkg { get; set; }

        public static HubJN genJN(JSONNode json)
        {
            HubJN c = new HubJN();
            c.url = json["url"].Value;
            c.idx = json["idx"].Value;
            c.isPkg = json["isPkg"].AsBool;

            return c;
        }
    }
}
