/*
 * Injects plugin entries into a serialized atom's JSON before that atom is restored. Each entry in
 * a fixed settings table is tested twice: first its kind against the config's isMe flag, then an
 * optional list of character prefixes. An entry that passes both is registered under a numbered
 * plugin# key in the PluginManager storable, and a storable with that plugin's default settings is
 * appended. The defaults are kept as single-quoted verbatim strings and become JSON by swapping
 * every single quote for a double quote. A plugin already in the manager, matched by the first two
 * dot-separated parts of its file, is not added again.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace MiraTra
{
    public class EmbodyUtils
    {
        /// <summary>
        /// kind selects which atoms get the plugin: 1 only when isMe, 2 only when not isMe, 3
        /// always, and any other value never. genders holds character-name prefixes, and null means
        /// no filter. file is written as-is into the plugins object. json is the default settings
        /// text, parsed anew on each add.
        /// </summary>
        private class PluginSetting
        {
            public int kind;
            public List<string> genders;
            public string file;
            public string json;
        }

        /// <summary>
        /// Built by the static initializer, so both JSON builders run when the class is first used.
        /// Entries are handled in list order and take consecutive plugin numbers in that order.
        /// Neither entry sets genders, so both pass the gender test.
        /// </summary>
        private static List<PluginSetting> pluginSettings = new List<PluginSetting>
        {
            new PluginSetting
            {
                kind = 1,
                file = "AcidBubbles.Embody.58:/Custom/Scripts/AcidBubbles/Embody/Embody.cslist",
                json = getEmbodyJSON()
            },
            new PluginSetting
            {
                kind = 3,
                file = "AcidBubbles.Glance.20:/Custom/Scripts/AcidBubbles/Glance/Glance.cs",
                json = getGlanceJSON()
            }
        };

        /// <summary>
        /// Edits atomJSON in place and never reads atom. Returns with no change when there is no
        /// PluginManager storable. Numbering starts at 1000 and rises only when a plugin is
        /// actually added. With both entries passing, the first becomes plugin#1000 with storable
        /// id plugin#1000_Embody, and the second becomes plugin#1001 with id plugin#1001_Glance.
        /// </summary>
        public static void AddPlugins(JSONClass atomJSON, Atom atom, AtomConfig config)
        {
            JSONClass pluginManager = getPluginManager(atomJSON);
            if (pluginManager == null) return;

            JSONArray storables = atomJSON["storables"].AsArray;
            JSONClass plugins = pluginManager["plugins"].AsObject;
            int num = 1000;
            foreach (PluginSetting setting in pluginSettings)
            {
                if (!shouldAdd(atomJSON, setting, config)) continue;
                // The file strings have the form creator.package.version:/path, so parts[0] and
                // parts[1] are creator and package. The duplicate check therefore matches any
                // installed version of that package.
                string[] parts = setting.file.Split('.');
                if (hasPlugin(plugins, parts[0] + "." + parts[1])) continue;

                plugins[$"plugin#{num}"] = setting.file;
                // The id joins the storable to its plugin key by number and package name, which is
                // how the pair is tied together.
                JSONClass json = (JSONClass)JSON.Parse(setting.json);
                json["id"] = $"plugin#{num}_{parts[1]}";
                storables.Add(json);

                num++;
            }
        }

        /// <summary>
        /// Both tests must pass. The kind test runs first, so the storable scan for the character
        /// happens only for entries that get past it.
        /// </summary>
        private static bool shouldAdd(JSONClass atomJSON, PluginSetting setting, AtomConfig config)
        {
            if (!shouldAddKind(setting, config.isMe)) return false;
            if (!shouldAddGender(atomJSON, setting)) return false;
            return true;
        }

        private static bool shouldAddKind(PluginSetting setting, bool isMe)
        {
            if (setting.kind == 3) return true;
            if (setting.kind == 1 && isMe) return true;
            if (setting.kind == 2 && !isMe) return true;

            return false;
        }

        /// <summary>
        /// A null genders list lets every atom through. Otherwise the character value of the
        /// geometry storable must start with one of the listed prefixes, so an empty list rejects
        /// every atom.
        /// </summary>
        private static bool shouldAddGender(JSONClass atomJSON, PluginSetting setting)
        {
            List<string> genders = setting.genders;
            if (genders == null) return true;

            string character = getCharacter(atomJSON);
            foreach(string gender in genders)
            {
                if (character.StartsWith(gender)) return true;
            }
            return false;

        }

        /// <summary>
        /// Returns the first storable whose id is exactly "PluginManager", or null when there is
        /// none.
        /// </summary>
        private static JSONClass getPluginManager(JSONClass atomJSON)
        {
            JSONArray storables = atomJSON["storables"].AsArray;
            foreach (JSONNode storable in storables)
            {
                JSONClass s = storable.AsObject;
                if (s["id"].Value == "PluginManager") return s;
            }
            return null;
        }

        /// <summary>
        /// Returns the character value of the first storable with id "geometry", or null when no
        /// such storable exists.
        /// </summary>
        private static string getCharacter(JSONClass atomJSON)
        {
            JSONArray storables = atomJSON["storables"].AsArray;
            foreach (JSONNode storable in storables)
            {
                JSONClass s = storable.AsObject;
                if (s["id"].Value == "geometry")
                {
                    return s["character"].Value;
                }
            }
            return null;
        }

        /// <summary>
        /// The trailing dot keeps the match to whole package names. For example, name "X.Glance"
        /// matches "X.Glance.20:/..." but not "X.GlanceExtra.1:/...". Every key in plugins is
        /// checked.
        /// </summary>
        private static bool hasPlugin(JSONClass plugins, string name)
        {
            foreach (string key in plugins.Keys)
            {
                string pluginFile = plugins[key].Value;
                if (pluginFile.StartsWith(name + ".")) return true;
            }
            return false;
        }

        /// <summary>
        /// Same quote-swapping pattern as the other builders, yielding an empty object.
        /// </summary>
        private static string getTemplateJSON()
        {
            return @"
            { 
            }
            ".Replace("'", "\"");
        }

        /// <summary>
        /// Default storable for the first plugin. All motion-control trackers are enabled,
        /// WorldScale, HideGeometry and EyeTarget are not selected, passenger offsets are zero and
        /// all trigger lists are empty. Every value is a string. The single quotes avoid doubled
        /// quotes inside the verbatim literal and are swapped by Replace.
        /// </summary>
        private static string getEmbodyJSON()
        {
            return @"
            { 
               'Version' : '3', 
               'Diagnostics' : { 
               }, 
               'Automation' : { 
                  'ToggleKey' : 'None'
               }, 
               'WorldScale' : { 
                  'Selected' : 'false'
               }, 
               'HideGeometry' : { 
                  'Selected' : 'false'
               }, 
               'OffsetCamera' : { 
               }, 
               'Passenger' : { 
                  'PositionOffset' : { 
                     'x' : '0', 
                     'y' : '0', 
                     'z' : '0'
                  }, 
                  'RotationOffset' : { 
                     'x' : '0', 
                     'y' : '0', 
                     'z' : '0'
                  }
               }, 
               'Trackers' : { 
                  'MotionControls' : { 
                     'Head' : { 
                        'Enabled' : 'true'
                     }, 
                     'LeftHand' : { 
                        'Enabled' : 'true'
                     }, 
                     'RightHand' : { 
                        'Enabled' : 'true'
                     }, 
                     'ViveTracker1' : { 
                        'Enabled' : 'true'
                     }, 
                     'ViveTracker2' : { 
                        'Enabled' : 'true'
                     }, 
                     'ViveTracker3' : { 
                        'Enabled' : 'true'
                     }, 
                     'ViveTracker4' : { 
                        'Enabled' : 'true'
                     }, 
                     'ViveTracker5' : { 
                        'Enabled' : 'true'
                     }, 
                     'ViveTracker6' : { 
                        'Enabled' : 'true'
                     }, 
                     'ViveTracker7' : { 
                        'Enabled' : 'true'
                     }, 
                     'ViveTracker8' : { 
                        'Enabled' : 'true'
                     }
                  }
               }, 
               'Snug' : { 
               }, 
               'EyeTarget' : { 
                  'Selected' : 'false'
               }, 
               'Wizard' : { 
               }, 
               'Triggers' : { 
                  'startActions' : [ 
                  ], 
                  'transitionActions' : [ 
                  ], 
                  'endActions' : [ 
                  ]
               }
            }
            ".Replace("'", "\"");
        }

        // https://hub.virtamate.com/resources/glance-ai-based-eye-and-head-control-and-blinking.1114/
        private static string getGlanceJSON()
        {
            // Default settings as string values. The quote swap depends on no value holding an
            // apostrophe, because every single quote becomes a double quote.
            return @"
            { 
               'PlayerMouthWeight' : '0.1', 
               'SelfHandsWeight' : '0.1049519', 
               'PersonsMouthWeight' : '0.1', 
               'PersonsChestWeight' : '0.1006793', 
               'PersonsNipplesWeight' : '0.0578736', 
               'PersonsFeetWeight' : '0.05359229', 
               'LockMinDuration' : '2', 
               'LockMaxDuration' : '4', 
               'SaccadeMinDuration' : '0.8', 
               'SaccadeMaxDuration' : '1.4', 
               'SaccadeRange' : '0.01', 
               'UnlockedTilt' : '4', 
               'BlinkSpaceMin' : '4', 
               'BlinkSpaceMax' : '8', 
               'BlinkTimeMin' : '0.2', 
               'BlinkTimeMax' : '0.3'
            }
            ".Replace("'", "\"");
        }

        private static string getSlapStuffJSON()
        {
            return @"
               'Version' : '1.1.0', 
               'Collision Controllers' : [ 
               ]
            ".Replace("'", "\"");
        }
    }
}
