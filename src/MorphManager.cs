/*
 * Tracks which clothing items, hair groups and morphs of a character atom are active and reports
 * what changed, for sending as JSON. The constructor takes a snapshot. Each non-diff call to a
 * Changes method compares the live state with that snapshot, returns the differences, updates a
 * cumulative diff dictionary and replaces the snapshot. In Station.ModeDiff the cumulative
 * dictionary is returned instead and the snapshot is left alone. The JSON methods wrap these calls
 * and return null when there is nothing to send.
 */
using System;
using System.Linq;
using System.Collections.Generic;
 
namespace MiraTra {
    public class MorphManager {
       private Atom atom;
       private DAZCharacterSelector selector;
       private List<DAZMorphBank> banks;
 
       /// <summary>
       /// Last reported value for each active morph uid; this is the baseline for the next
       /// comparison.
       /// </summary>
       private Dictionary<string, float> activeMorphs = new Dictionary<string, float>();
       /// <summary>
       /// Unlike the clothing and hair diffs, this one also holds unchanged morphs, because every
       /// non-diff MorphChanges call writes each active morph into it.
       /// </summary>
       private Dictionary<string, float> diffMorphs = new Dictionary<string, float>();
 
       private HashSet<string> activeClothings = new HashSet<string>();
       private Dictionary<string, bool> diffClothings = new Dictionary<string, bool>();
 
       private HashSet<string> activeHairs = new HashSet<string>();
       private Dictionary<string, bool> diffHairs = new Dictionary<string, bool>();
 
       public MorphManager(Atom atom) {
           this.atom = atom;
           // Updater builds this only for Person atoms, whose geometry storable supplies the
           // clothing, hair and morph banks read below.
           selector = atom.GetStorableByID("geometry") as DAZCharacterSelector;
 
           foreach (DAZClothingItem m in selector.clothingItems.Where(m => m.active)) {
               activeClothings.Add(m.uid);
           }
           foreach (DAZHairGroup m in selector.hairItems.Where(m => m.active)) {
               activeHairs.Add(m.uid);
           }
 
           banks = new List<DAZMorphBank>(){ selector.morphBank1, 
                                             selector.morphBank2, 
                                             selector.morphBank3 };
           foreach(DAZMorphBank bank in banks) {
               if (bank == null || bank.morphs == null) continue;
               // Morphs whose uid starts with Eyelids are left out here and in MorphChanges, so
               // they are never tracked or sent.
               foreach (DAZMorph m in bank.morphs.Where(m => m.active && !m.uid.StartsWith("Eyelids"))) {
                   activeMorphs.Add(m.uid, m.morphValue);
               }
           }
       }
 
       public Dictionary<string, bool> ClothingChanges(int mode) {
           // The live cumulative dictionary is returned, not a copy, so later calls keep changing
           // what the caller holds.
           if (mode.Equals(Station.ModeDiff)) return diffClothings;
 
           Dictionary<string, bool> changes = new Dictionary<string, bool>();
           HashSet<string> newActive = new HashSet<string>();
 
           foreach (DAZClothingItem m in selector.clothingItems.Where(m => m.active)) {
               string uid = m.uid;
               if (!activeClothings.Contains(uid)) {
                   changes.Add(uid, true);
                   diffClothings[uid] = true;
               }
               newActive.Add(uid);
               // Removing each still-active uid from the old set leaves only items that were
               // active before and are not now; the loop below reports those as false.
               activeClothings.Remove(uid);
           }
           foreach (string uid in activeClothings) {
               changes.Add(uid, false);
               diffClothings[uid] = false;
           }
           activeClothings = newActive;
           return changes;
       }
 
       public Dictionary<string, bool> HairChanges(int mode) {
           if (mode.Equals(Station.ModeDiff)) return diffHairs;
 
           Dictionary<string, bool> changes = new Dictionary<string, bool>();
           HashSet<string> newActive = new HashSet<string>();
 
           foreach (DAZHairGroup m in selector.hairItems.Where(m => m.active)) {
               string uid = m.uid;
               if (!activeHairs.Contains(uid)) {
                   changes.Add(uid, true);
                   diffHairs[uid] = true;
               }
               newActive.Add(uid);
               activeHairs.Remove(uid);
           }
           foreach (string uid in activeHairs) {
               changes.Add(uid, false);
               diffHairs[uid] = false;
           }
           activeHairs = newActive;
           return changes;
       }
 
       public Dictionary<string, float> MorphChanges(int mode) {
           if (mode.Equals(Station.ModeDiff)) return diffMorphs;
 
           Dictionary<string, float> changes = new Dictionary<string, float>();
           Dictionary<string, float> newActive = new Dictionary<string, float>();
           foreach(DAZMorphBank bank in banks) {
               if (bank == null || bank.morphs == null) continue;
               foreach (DAZMorph m in bank.morphs.Where(m => m.active && !m.uid.StartsWith("Eyelids"))) {
                   float newValue = m.morphValue;
                   if (activeMorphs.ContainsKey(m.uid)) {
                       float oldValue = activeMorphs[m.uid];
                       // A change of 0.05 or less is not reported, and the old value stays as the
                       // baseline, so slow drift accumulates. For example, old 0.30 and new 0.34
                       // is skipped and 0.30 is kept; a later 0.36 differs by 0.06 and is sent.
                       if (Math.Abs(oldValue - newValue) > 0.05) {
                           changes.Add(m.uid, newValue);
                       }
                       else {
                           newValue = oldValue;
                       }
                   }
                   else {
                       changes.Add(m.uid, newValue);       
                   }
                   
                   // Every active morph is written here, with the baseline value when its change
                   // was too small to report.
                   diffMorphs[m.uid] = newValue;
                   newActive.Add(m.uid, newValue);
                   activeMorphs.Remove(m.uid);
               }
           }
           // The remaining entries are morphs that were active last time but not now. Each is
           // looked up in the first bank that has its uid and sent with its current value; a morph
           // found in no bank is dropped silently.
           foreach (var kv in activeMorphs) {
               DAZMorph target = null;
               foreach (DAZMorphBank bank in banks) {
                   if (bank == null) continue;
                   target = bank.GetMorphByUid(kv.Key);
                   if (target != null) break;
               }
               if (target != null) {
                   changes.Add(target.uid, target.morphValue);
                   diffMorphs[target.uid] = target.morphValue;
               }
           }
           activeMorphs = newActive;
           return changes;
       }
 
       public SimpleJSON.JSONNode MorphJSON(int mode) {
           SimpleJSON.JSONClass j = new SimpleJSON.JSONClass();
           Dictionary<string, float> changes = MorphChanges(mode);
           if (changes.Count == 0) return null;
           foreach (var kv in changes) {
               // The invariant culture keeps the decimal point a dot, which matches the
               // float.Parse in UpdaterSync.
               j[kv.Key] = kv.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
           }
           return j;
       }
 
       public SimpleJSON.JSONNode ClothingJSON(int mode) {
           SimpleJSON.JSONClass j = new SimpleJSON.JSONClass();
           Dictionary<string, bool> changes = ClothingChanges(mode);
           if (changes.Count == 0) return null;
           foreach (var kv in changes) {
               // Booleans travel as the strings 1 and 0; UpdaterSync treats only 1 as true.
               j[kv.Key] = kv.Value ? "1" : "0";
           }
           return j;
       }
 
       public SimpleJSON.JSONNode HairJSON(int mode) {
           SimpleJSON.JSONClass j = new SimpleJSON.JSONClass();
           Dictionary<string, bool> changes = HairChanges(mode);
           if (changes.Count == 0) return null;
           foreach (var kv in changes) {
               j[kv.Key] = kv.Value ? "1" : "0";
           }
           return j;
       }
    }
}
