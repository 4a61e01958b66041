/*
 * Applies sync data received from a peer to the local scene, reading the keys and encodings that
 * Updater and the managers write. AfterSyncPeer takes the updater array from the peer info and
 * passes each entry to SyncAtom. SyncAtom looks up the atom by uid and applies controller
 * transforms, the on and collision flags, morph values, clothing and hair.
 */
using UnityEngine;
 
namespace MiraTra {
    public class UpdaterSync {
 
       public static void AfterSyncPeer(SyncPeerJN peer) {
           // One try block covers the whole array, so an exception in any entry is logged and the
           // entries after it are skipped.
           try {
             SimpleJSON.JSONClass fullJ = peer.info.AsObject;
             SimpleJSON.JSONArray upJs = fullJ[Updater.Key.Updater].AsArray;
             foreach (SimpleJSON.JSONClass upJ in upJs) {
               SyncAtom(upJ);
             }
           } catch (System.Exception e) {
             SuperController.LogError("AfterSyncPeer e: " + e.Message);
           }
       }
 
       public static void SyncAtom(SimpleJSON.JSONClass upJ) {
           var id = upJ[Updater.Key.Uid];
           
           var updatersDict = Globals.app.puppet.Updaters;
           // updater is null for atoms Puppet does not track; their transforms are still applied,
           // but no Target cooldown is set.
           Updater updater = updatersDict.ContainsKey(id) ? updatersDict[id] : null;
           var atom = SuperController.singleton.GetAtomByUid(id);
           // An unknown uid drops the whole entry.
           if (atom == null) return;
 


           SimpleJSON.JSONNode targetsJ = upJ[Updater.Key.Target];
           if (targetsJ != null) {
               foreach (SimpleJSON.JSONClass targetJ in targetsJ.AsArray) {
                   SimpleJSON.JSONNode nameJ = targetJ["n"];
                   Target target = updater != null ? (updater.targets.ContainsKey(nameJ) ? updater.targets[nameJ] : null) : null;
                   SimpleJSON.JSONNode transformJ = targetJ["t"];
                   FreeControllerV3 fc = atom.GetStorableByID(nameJ) as FreeControllerV3;
                   if (fc == null) continue;
                   TransformUtils.JSONTransform(fc.transform, transformJ);
                   // Overwrite makes the local Target take the received pose as its baseline and
                   // skip two checks, so the pose is not sent back to the peer.
                   if (target != null) target.Overwrite();
               }
           }


           SimpleJSON.JSONNode topBoolJ = upJ[Updater.Key.TopBool];
           if (topBoolJ != null) {
               SimpleJSON.JSONClass topBoolK = topBoolJ.AsObject;
               foreach (string key in topBoolK.Keys) {
                   // Only the string 1 counts as true, and keys other than the two flags are
                   // ignored.
                   bool value = topBoolK[key].Value.Equals("1");
                   if (key == "on") atom.SetOn(value);
                   else if (key == "collisionEnabled") atom.collisionEnabled = value;                                    
               }
           }
 
           DAZCharacterSelector selector = atom.GetStorableByID("geometry") as DAZCharacterSelector;
           SimpleJSON.JSONNode morphsJ = upJ[Updater.Key.Morph];
           if (morphsJ != null) {
               SimpleJSON.JSONClass morphsK = morphsJ.AsObject;
               foreach(string uid in morphsK.Keys) {
                   // Parsed with the invariant culture to match MorphJSON. The value is set in
                   // every bank that has the uid, and uids that no bank has are ignored.
                   float morph = float.Parse(morphsK[uid], System.Globalization.CultureInfo.InvariantCulture);
                   foreach(DAZMorphBank bank in new[]{selector.morphBank1, 
                                                      selector.morphBank2, 
                                                      selector.morphBank3}) {
                       if (bank == null) continue;
                       DAZMorph target = bank.GetMorphByUid(uid);
                       if (target == null) continue;
                       target.SetValue(morph);
                   }
               }
           }
 
           SimpleJSON.JSONNode clothingsJ = upJ[Updater.Key.Clothing];
           if (clothingsJ != null) {
               SimpleJSON.JSONClass clothingsK = clothingsJ.AsObject;
               foreach (string uid in clothingsK.Keys) {
                   bool value = clothingsK[uid].Value.Equals("1");
                   selector.SetActiveClothingItem(uid, value, false);
               }
           }
           SimpleJSON.JSONNode hairsJ = upJ[Updater.Key.Hair];
           if (hairsJ != null) {
               SimpleJSON.JSONClass hairsK = hairsJ.AsObject;
               foreach (string uid in hairsK.Keys) {
                   bool value = hairsK[uid].Value.Equals("1");
                   selector.SetActiveHairItem(uid, value, false);
               }
           }
       }
    }
}
