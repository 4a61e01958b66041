/*
 * Parses a "peers" array into a list of SyncPeerJN, one per element in array order. The
 * constructor creates the list, so peers is never null, even when nothing is added.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace MiraTra {
    public class RtcJN {
        public List<SyncPeerJN> peers { get; set; }

        public RtcJN() {
            peers = new List<SyncPeerJN>();
        }

        public static RtcJN genJN(JSONNode json) {
            RtcJN c = new RtcJN();

            var jpeers = json["peers"].AsArray;
            if (jpeers != null) {
                foreach (JSONNode jpeer in jpeers) {
                    c.peers.Add(SyncPeerJN.genJN(jpeer));
                }
            }
            return c;
        }
    }
}
