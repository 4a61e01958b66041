/*
 * Parses one chat participant: its id, its isMe flag, the username from the nested "user" object,
 * and from "info" both a ChatterInfoJN and the participant's atoms. The username is the namespace
 * of those atoms and the base of the participant's own uid.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace MiraTra

{
    public class ChatterJN
    {
        public string id { get; set; }
        public ChatterInfoJN info { get; set; }
        private string username { get; set; }
        public bool isMe { get; set; }
        public List<AtomConfig> atoms = new List<AtomConfig>();

        public static ChatterJN genJN(JSONClass json)
        {
            ChatterJN c = new ChatterJN();
            var id = json["id"];
            if (id != null) c.id = id.Value;
            c.isMe = json["isMe"].AsBool;
            var user = json["user"].AsObject;
            // Read before the atoms below, because it is passed to each AtomConfig as its
            // namespace.
            if (user != null) c.username = user["username"].Value;

            var info = json["info"].AsObject;
            if (info != null)
            {   
                c.info = ChatterInfoJN.genJN(info);
                var jatoms = info["atoms"].AsArray;
                if (jatoms != null)
                {
                    foreach (JSONClass jatom in jatoms)
                    {
                        // With username "ann" and an atom uid "Person", that atom's getUid gives
                        // "MC_ann_Person".
                        c.atoms.Add(AtomConfig.genJN(c.username, jatom));
                    }
                }
            }
            return c;
        }

        /// <summary>
        /// For username "ann" this gives "MC_ann", the prefix that the chatter's atoms extend.
        /// </summary>
        public string getUid() {
            return $"MC_{username}";
        }
    }
}
