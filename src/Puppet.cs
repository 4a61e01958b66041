/*
 * Keeps the scene's atoms in line with a chat description and owns the map of per-atom Updaters.
 * UpdateChat runs ExecChat one run at a time behind the Creating flag, then stores the chat on the
 * station. ExecChat reuses the Updaters for uids it already knows, creates atoms missing from the
 * scene, removes atoms whose uids no longer appear, and swaps in the new map. WaitForEmbody is
 * started for the user's own newly created atom.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
 
namespace MiraTra {
 
    public class Puppet {
       public Dictionary<string, Updater> Updaters = new Dictionary<string, Updater>();
       public bool Creating = false;
       private int _debugId = 0;
 
       public IEnumerator UpdateChat(ChatJN chat) { // sync threads
           ++_debugId;
           // Waits for any earlier run to clear Creating, so this chat update starts only after
           // the previous one has finished rebuilding Updaters.
           yield return new WaitWhile(()=>Creating);
           Creating = true;
           yield return ExecChat(chat);
           Globals.app.station.chat = chat;
           if (chat != null) Globals.app.station.label.ShowLabelsSafe();
           Creating = false;
       }
 
       public IEnumerator ExecChat(ChatJN chat) {
           // Works on a copy so the live map stays untouched until the end; entries still in old
           // after the loop are atoms to delete.
           var old = new Dictionary<string, Updater>(Updaters);
           var fresh = new Dictionary<string, Updater>();
 
           List<List<AtomConfig>> atomConfigsList = new List<List<AtomConfig>>();
           // A null chat leaves the list empty, so every tracked atom is removed and Updaters ends
           // up empty.
           if (chat != null) {
               atomConfigsList.Add(chat.atoms);
               atomConfigsList.AddRange(from c in chat.chatters select c.atoms);
           }
 
           foreach (var atomConfigs in atomConfigsList) {
               foreach (var atomConfig in atomConfigs) {
                   var uid = atomConfig.getUid();
                   if (old.ContainsKey(uid)) {
                       var updater = old[uid];
                       updater.UpdateAtomConfig(atomConfig);
                       fresh[uid] = updater;
                       old.Remove(uid);
                   }
                   else {
                       var applied = true;
                       // An atom is created only when the scene lacks the uid. An untracked atom
                       // that already exists is wrapped as it is, with applied left true and the
                       // config not applied.
                       if (SuperController.singleton.GetAtomByUid(uid) == null) { // add atom
                           var adding = SuperController.singleton.AddAtomByType(atomConfig.type, uid, true);
                           // Steps through AddAtomByType by hand so its yields pass through this
                           // coroutine and the atom exists before the lookup below.
                           while (adding.MoveNext()) {
                               yield return adding.Current;
                           }
                           var newAtom = SuperController.singleton.GetAtomByUid(uid);
                           applied = PuppetUtils.ApplyAtomConfig(atomConfig, newAtom);
                           if (atomConfig.isMe) {
                               // Started as a separate coroutine so ExecChat does not wait up to
                               // ten seconds for the plugin.
                               SuperController.singleton.StartCoroutine(WaitForEmbody(newAtom));
                           }
                       }
                       var atom = SuperController.singleton.GetAtomByUid(uid);
                       fresh[uid] = new Updater(atom, atomConfig, applied);
                   }
               }
           }
 
           foreach (var oldKV in old) { // delete atom
              var updater = oldKV.Value;
              var atom = SuperController.singleton.GetAtomByUid(updater.uid);
              if (atom != null) SuperController.singleton.RemoveAtom(atom);
           }
           Updaters = fresh;
       }
 
       public IEnumerator WaitForEmbody(Atom atom) {
           // Unscaled time keeps the ten-second limit independent of Time.timeScale; with a 0.3
           // second pause between tries, that gives about 34 checks.
           var expiration = Time.unscaledTime + 10f;
           while (Time.unscaledTime < expiration) {
               string storableId = atom.GetStorableIDs().Find(
                   id => id.StartsWith("plugin#") && id.EndsWith("_Embody"));
               if (storableId != null) {
                   SuperController.singleton.ShowMainHUD(true, false);
                   SuperController.singleton.gameMode = SuperController.GameMode.Edit;
                   JSONStorable embody = atom.GetStorableByID(storableId);
                   // DontRequireReceiver avoids an error if nothing on the storable handles
                   // SelectAndOpenUI.
                   embody.SendMessage("SelectAndOpenUI", null , SendMessageOptions.DontRequireReceiver);
                   break;
               }
               yield return new WaitForSeconds(0.3f);
           }
       }
   }
}
