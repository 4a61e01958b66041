/*
 * Gathers one atom's outgoing sync data. The constructor sets up a TopManager, a Target for each
 * Person control (or a single control for other types), a MorphManager for Person atoms and a
 * WebManager for web types. genData builds a JSON object under the short keys in Key and returns
 * null for atoms that cannot be controlled or are off. Morph, clothing and hair data take turns
 * across calls unless the mode is Station.ModeDiff.
 */
using System.Collections.Generic;
using UnityEngine;
 
namespace MiraTra {
   public class Updater {
       public AtomConfig atomConfig;
       public string uid;
 
       private Atom atom;
       public bool applied;
 
       public TopManager topManager;
 
       public MorphManager morphManager;
       public WebManager webManager;
 
       public Dictionary<string, Target> targets = new Dictionary<string, Target>();
 
       private int _forceTick = 0;

       /// <summary>
       /// UpdaterSync reads these same short wire keys, so a change here must be matched on the
       /// receiving side.
       /// </summary>
       public static class Key {
           public const string Uid = "i";
           public const string Updater = "us";
           public const string Target = "ts";
           public const string TopBool = "tbl";

           public const string Morph = "ms";
           public const string Clothing = "cs";
           public const string Hair = "hs";
           public const string Web = "web";

           public static List<string> All = new List<string>() {
               Target, TopBool,
               Morph, Clothing, Hair, Web
           };
       }
 
       public Updater(Atom atom, AtomConfig atomConfig, bool applied) {
           this.atom = atom;
           this.atomConfig = atomConfig;
           this.applied = applied;
           uid = atom.uid;
           topManager = new TopManager(atom);
           if (atom.type == "Person") {
               foreach (string name in PuppetUtils.ControlList) {
                   addTarget(name);
               }
               morphManager = new MorphManager(atom);
           } else {
               addTarget("control");
           }
           if (PuppetUtils.WebTypes.Contains(atom.type)) {
               webManager = new WebManager(atom);
           }
       }
 
       public void UpdateAtomConfig(AtomConfig atomConfig) {
           // The config is reapplied only when it differs; applied keeps the last result, and the
           // new config is stored either way.
           if (PuppetUtils.isChanged(this.atomConfig, atomConfig)) {
               applied = PuppetUtils.ApplyAtomConfig(atomConfig, atom, true);
           }
           this.atomConfig = atomConfig;
       }
 
       private void addTarget(string name) {
           FreeControllerV3 fc = atom.GetStorableByID(name) as FreeControllerV3;
           // Controls the atom does not have are skipped, so targets may hold fewer names than the
           // control list.
           if (fc != null)
               targets.Add(name, new Target(name, fc, atom));
       }
 
       private SimpleJSON.JSONArray getTargetsData(int mode) {
           SimpleJSON.JSONArray j = new SimpleJSON.JSONArray();
           foreach (KeyValuePair<string, Target> kv in targets) {
               Target target = kv.Value;
               // Mode 0 sends only targets that moved past their thresholds; any other mode sends
               // every target. Cut then makes the sent pose the new baseline.
               if (mode == 0 && 
                   !target.Over()) continue;
               target.Cut();
               var data = target.genData();
               if (data != null) {
                   j.Add(data);
               }
           }
           if (j.Count == 0) return null;
           return j;
       }
 
       public SimpleJSON.JSONClass genData(int mode) {
           if (!atomConfig.canControl()) return null;
           if (atom == null) return null;
           if (!atom.on) return null;
 
           var j = new SimpleJSON.JSONClass();
           j[Key.Uid] = uid;
 
           SimpleJSON.JSONNode topJ = topManager.BoolJSON(mode);
           if (topJ != null) j[Key.TopBool] = topJ;
 
           if (morphManager != null) {
               // _forceTick picks one category per call: 0 for morphs, 1 for clothing and 2 for
               // hair, so a tick of 4 sends clothing. The managers update their snapshots only
               // when asked, so changes made during skipped calls are still caught on the next
               // turn.
               if (mode.Equals(Station.ModeDiff) || _forceTick % 3 == 0) {
                   SimpleJSON.JSONNode morphJ = morphManager.MorphJSON(mode);
                   if (morphJ != null) j[Key.Morph] = morphJ;
               }
               if (mode.Equals(Station.ModeDiff) || _forceTick % 3 == 1) {
                   SimpleJSON.JSONNode clothingJ = morphManager.ClothingJSON(mode);
                   if (clothingJ != null) j[Key.Clothing] = clothingJ;
               }
               if (mode.Equals(Station.ModeDiff) || _forceTick % 3 == 2) {
                   SimpleJSON.JSONNode hairJ = morphManager.HairJSON(mode);
                   if (hairJ != null) j[Key.Hair] = hairJ;
               }
           }
 
           if (webManager != null) {
               SimpleJSON.JSONNode webJ = webManager.JSON(mode);
               if (webJ != null) j[Key.Web] = webJ;
           }
           
           SimpleJSON.JSONArray targetsJ = getTargetsData(mode);
           if (targetsJ != null) j[Key.Target] = targetsJ;

           // The counter wraps to 0 at 30, a multiple of 3, so the rotation continues without a
           // skip; it also advances in diff mode.
           if (++_forceTick % 30 == 0) _forceTick = 0;
           
           if (j.Count == 0) return null;
           return j;
       }
   }
}
