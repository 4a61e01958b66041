/*
 * Helpers for mirroring scene atoms. Fixed sets leave some atoms out by uid, type or category.
 * ApplyAtomConfig loads an atom's saved JSON from its configured source scene and restores it onto
 * a live atom. On a first apply to a Person it turns collision off and adds plugins through
 * EmbodyUtils. On a reload it instead writes the atom's current control position into the JSON, so
 * the restore does not move it. Small comparers detect a changed source and equal chat payloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Timers;
using SimpleJSON;

namespace MiraTra
{
    public class PuppetUtils
    {
        public static HashSet<string> ExcludeUids = new HashSet<string> { "MCWebBrowser" };
        public static HashSet<string> ExcludeTypes = new HashSet<string> { "WindowCamera", "PlayerNavigationPanel" };
        public static HashSet<string> ExcludeCategories = new HashSet<string> { "Sound", "Triggers" };
        public static List<string> WebTypes = new List<string>{ "WebPanelEmissive", "WebBrowser", "WebPanel" };
        public static List<string> ControlList = new List<string>
        {
            "control",
            "hipControl",
            "pelvisControl",
            "chestControl",
            "headControl",
            "rHandControl",
            "lHandControl",
            "rFootControl",
            "lFootControl",
            "neckControl",
            "eyeTargetControl",
            "rNippleControl",
            "lNippleControl",
            "testesControl",
            "penisBaseControl",
            "penisMidControl",
            "penisTipControl",
            "rElbowControl",
            "lElbowControl",
            "rKneeControl",
            "lKneeControl",
            "rToeControl",
            "lToeControl",
            "abdomenControl",
            "abdomen2Control",
            "rThighControl",
            "lThighControl",
            "rArmControl",
            "lArmControl",
            "rShoulderControl",
            "lShoulderControl",
        };

        /// <summary>
        /// An atom is excluded when any one of its uid, type or category is in the matching set.
        /// All lookups are exact.
        /// </summary>
        public static bool ShouldExclude(Atom atom)
        {
            if (ExcludeUids.Contains(atom.uid)) return true;
            if (ExcludeTypes.Contains(atom.type)) return true;
            if (ExcludeCategories.Contains(atom.category)) return true;
            return false;
        }

        /// <summary>
        /// A null config or source counts as a null path and uid. Two null configs are therefore
        /// unchanged, while null against a config with a set source counts as a change.
        /// </summary>
        public static bool isChanged(AtomConfig prev, AtomConfig next)
        {
            string a = prev?.source?.path;
            string b = next?.source?.path;
            string x = prev?.source?.uid;
            string y = next?.source?.uid;
            return a != b || x != y;
        }

        /// <summary>
        /// Returns true and does nothing when no source is set. Returns false when the source atom
        /// cannot be found. Otherwise returns true, even when atom is null and nothing is restored.
        /// </summary>
        public static bool ApplyAtomConfig(AtomConfig config, Atom atom, bool isReload = false)
        {
            if (config.source == null) return true;
            JSONClass atomState = FM.GetAtom(config.source.path, config.source.uid);
            if (atomState == null) return false;

            if (atom != null)
            {
                if (isReload)
                    PresetAtomJSON(atomState, atom);
                else
                {
                    // Plugins and the collision flag are added only on a first apply, never on a
                    // reload, so a reload does not add them again.
                    if (atom.type == "Person")
                    {
                        atomState["collisionEnabled"] = "false";
                        EmbodyUtils.AddPlugins(atomState, atom, config);
                    }
                }

                // Restore, LateRestore and PostRestore run in this order on the same edited JSON.
                atom.Restore(atomState, true, true, true, null, false, false, true, false);
                atom.LateRestore(atomState, true, true, true, false, true, false);
                atom.PostRestore();
            }
            return true;
        }


        // Avoid moving when restored if the control is same as preset.
        public static void PresetAtomJSON(JSONClass atomJSON, Atom atom)
        {
            // Only the first storable with id "control" that also has a position is changed. The
            // break stops the loop after it.
            FreeControllerV3 control = atom.GetStorableByID("control") as FreeControllerV3;
            if (control == null) return;

            Vector3 position = control.transform.position;
            JSONArray storable = atomJSON["storables"].AsArray;
            foreach (JSONNode s in storable)
            {

                JSONClass storableJSON = s.AsObject;
                if (storableJSON["id"].Value != "control") continue;

                if (s["position"] == null)
                {
                    continue;
                }
                JSONClass p = s["position"].AsObject;
                // Writes up to six decimals with no trailing zeros, so 1.5 becomes "1.5".
                p["x"] = position.x.ToString("0.######");
                p["y"] = position.y.ToString("0.######");
                p["z"] = position.z.ToString("0.######");
                break;
            }
        }

        // used for string representation
        public static bool ChatEqual(ChatJN c1, ChatJN c2)
        {
            // Two nulls are equal and one null is not. Otherwise the serialized JSON text is
            // compared, so key order and formatting count.
            if (c1 == null && c2 == null) return true;
            if (c1 == null || c2 == null) return false;
            return c1.json.ToString() == c2.json.ToString();
        }
    }
}
