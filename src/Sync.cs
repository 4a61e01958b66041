/*
 * SyncJN serializes back into a JSON object that holds only its info node, and fromId is not
 * written. SyncPeerJN reads a peer's id string and info node from JSON.
 */
using SimpleJSON;

namespace MiraTra {
    public class SyncJN {
        public JSONNode info {get; set;}
        public string fromId {get ; set;}

        public JSONNode toJSON() {
            var json = JSONNode.Parse("{}");

            // When info is null the result is the empty object "{}".
            if (info != null) json["info"] = info;

            return json;
        }
    }

    public class SyncPeerJN {
        public string id {get;set;}
        public JSONNode info {get; set;}

        public static SyncPeerJN genJN(JSONNode json) {
            SyncPeerJN c = new SyncPeerJN();

            var id = (string)json["id"];
            if (id != null) c.id = id;
            var info = json["info"];
            if (info != null) c.info = info;

            return c;
        }
    }
}
