/*
 * Parses atom descriptions out of SimpleJSON objects. AtomConfig.genJN reads the flat fields and
 * passes the nested "source" object to AtomSource.genJN, and ChatterInfoJN.genJN copies url, atom
 * and path strings from a chatter's info object. An AtomConfig carries a namespace given by the
 * caller, which getUid folds into the id it returns, while canControl decides control from the
 * isMe flag and the permission number.
 */
using SimpleJSON;

namespace MiraTra
{
    public class AtomSource
    {
        public string uid { get; set; }
        public string url { get; set; }

        public string path { get; set; }

        public static AtomSource genJN(JSONClass json)
        {
            // A null object gives a null source rather than an empty one, so readers of
            // AtomConfig.source must allow null.
            if (json == null) return null;
            return new AtomSource
            {
                uid = json["uid"].Value,
                url = json["url"].Value,
                path = json["path"].Value
            };
        }
    }
    public class AtomConfig
    {
        public string ns { get; set; }
        public string uid { get; set; }
        public string type { get; set; }
        public bool isMe {get;set;}
        public int permission { get; set; }
        public AtomSource source { get; set; }

        public static AtomConfig genJN(string ns, JSONClass json)
        {
            // Absent "isMe" and "permission" keys fall back to false and 0, so an atom with
            // neither key fails canControl.
            return new AtomConfig
            {
                ns = ns,
                isMe = json.HasKey("isMe") ? json["isMe"].AsBool : false,
                uid = json["uid"].Value,
                type = json["type"].Value,
                permission = json.HasKey("permission") ? json["permission"].AsInt : 0,
                source = AtomSource.genJN(json["source"].AsObject),
                
            };
        }

        /// <summary>
        /// With no namespace the bare uid is returned; with ns "ann" and uid "Person" the result is
        /// "MC_ann_Person".
        /// </summary>
        public string getUid() {
            return ns == null ? uid : $"MC_{ns}_{uid}";
        }

        /// <summary>
        /// For an atom not marked isMe, only a permission of exactly 1 grants control; 0, 2 or any
        /// other number does not.
        /// </summary>
        public bool canControl() {
            return isMe || permission == 1;
        }
    }

    public class ChatterInfoJN {
        public string url { get; set; }
        public string atom { get; set; }
        public string path { get; set; }

        /// <summary>
        /// Each field is assigned only when the value read is not null, and otherwise keeps its
        /// default of null.
        /// </summary>
        public static ChatterInfoJN genJN(JSONClass json) {
            ChatterInfoJN o = new ChatterInfoJN();
            var url = json["url"].Value;
            if (url != null) o.url = url;
            var atom = json["atom"].Value;
            if (atom != null) o.atom = atom;
            var path = json["path"].Value;
            if (path != null) o.path = path;
            return o;
        }
    }


}
