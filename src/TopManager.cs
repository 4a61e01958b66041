/*
 * Tracks an atom's on and collisionEnabled flags the same way MorphManager tracks clothing. It
 * keeps a snapshot from the constructor, reports changes since the last non-diff call, and returns
 * a cumulative diff in Station.ModeDiff. BoolJSON encodes the changes as 1 or 0 and returns null
 * when there are none.
 */
using System;
using System.Linq;
using System.Collections.Generic;
 
namespace MiraTra {
    public class TopManager {
       private Atom atom;
 
       private HashSet<string> activeBools = new HashSet<string>();
       private Dictionary<string, bool> diffBools = new Dictionary<string, bool>();
       public TopManager(Atom atom) {
           this.atom = atom;
           if (atom.on) activeBools.Add("on");
           if (atom.collisionEnabled) activeBools.Add("collisionEnabled");
       }
 
       public Dictionary<string, bool> BoolChanges(int mode) {
           if (mode.Equals(Station.ModeDiff)) return diffBools;
 
           Dictionary<string, bool> changes = new Dictionary<string, bool>();
           HashSet<string> newActive = new HashSet<string>();
 
           if (atom.collisionEnabled) addBool("collisionEnabled", changes, newActive);
           if (atom.on) addBool("on", changes, newActive);
 
           // Flags left in the old set were on before and are off now, so each is reported as
           // false.
           foreach (var s in activeBools) {
               changes.Add(s, false);
               diffBools[s] = false;
           }
           activeBools = newActive;
           return changes;
       }
 
       /// <summary>
       /// Reports the flag as turned on only if it was off last time. It also moves the flag into
       /// the new set so the loop in BoolChanges does not report it as false.
       /// </summary>
       private void addBool(string uid, Dictionary<string, bool> changes, HashSet<string> newActive) {
           if (!activeBools.Contains(uid)) {
               changes.Add(uid, true);
               diffBools[uid] = true;
           }
           newActive.Add(uid);
           activeBools.Remove(uid);
       }
 
       public SimpleJSON.JSONNode BoolJSON(int mode) {
           SimpleJSON.JSONClass j = new SimpleJSON.JSONClass();
           Dictionary<string, bool> changes = BoolChanges(mode);
           if (changes.Count == 0) return null;
           foreach (var kv in changes) {
               j[kv.Key] = kv.Value ? "1" : "0";
           }
           return j;
       }
    }
}
