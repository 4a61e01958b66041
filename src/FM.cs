/*
 * File helpers over the host's secure file manager. User data is stored as numbered snapshots
 * named UserData plus six digits plus .json in one fixed folder. Reads take the highest number
 * found, and writes always create the next one, so earlier snapshots stay on disk. Other helpers
 * list package folders, gather .json files recursively and rewrite package paths to their .latest
 * form. They also read atoms out of scene JSON, replacing the SELF:/ alias with the real package
 * name before an atom is looked up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MVR.FileManagementSecure;
using SimpleJSON;
using UnityEngine;

namespace MiraTra
{
    internal static class FM
    {
        // saves\MiraTra\UserData\UserDataXXXXXX.json
        public const string MiraTraFolder = @"Saves\MiraTra\UserData";
        /// <summary>
        /// Root folder of packages. AllPackageNames strips this name plus one separator from each
        /// directory it lists.
        /// </summary>
        public const string AddonPackages = "AddonPackages";

        public static void CreateMiraTraFolders()
        {
            // The MiraTra folder is created only when Saves\PluginData already exists. Otherwise
            // the function just logs a message.
            if (FileManagerSecure.DirectoryExists(@"Saves\PluginData"))
            {
                if (!FileManagerSecure.DirectoryExists(MiraTraFolder))
                    FileManagerSecure.CreateDirectory(MiraTraFolder);
            }
            else
                SuperController.LogMessage("BrowserAssist: this function requires the folder Saves\\PluginData to exist.");
        }

        public static string GenUserDataFilename(int ver)
        {
            // D6 pads to six digits, so version 42 gives
            // Saves\MiraTra\UserData\UserData000042.json. The fixed width is what lets LargestVer
            // sort names as plain strings and read the number back from a fixed position.
            return MiraTraFolder + @"\UserData" + ver.ToString("D6") + ".json";
        }

        public static string ReadUserData()
        {
            // When no snapshots exist, LargestVer is 0 and the version-0 file is normally absent,
            // so "{}" is returned.
            string filename = GenUserDataFilename(LargestVer());
            string str = "{}";
            if (FileManagerSecure.FileExists(filename))
            {
                str = FileManagerSecure.ReadAllText(filename);
            }
            return str;
        }
        public static void WriteUserData(string str)
        {
            // Never overwrites an existing snapshot: with none present, the first write creates
            // UserData000001.json, and each later write takes the next number.
            string filename = GenUserDataFilename(LargestVer() + 1);
            FileManagerSecure.WriteAllText(filename, str);
        }

        public static int LargestVer()
        {
            // Returns 0 when the folder is missing or empty. It also returns 0 on any exception,
            // such as no file matching the prefix (index 0 of an empty list) or non-digits after
            // the prefix. Because of zero padding, a descending string sort puts the highest
            // number first: UserData000010 comes before UserData000009.
            try
            {
                string prefix = MiraTraFolder + @"\UserData";
                if (!FileManagerSecure.DirectoryExists(MiraTraFolder)) return 0;
                string[] files = FileManagerSecure.GetFiles(MiraTraFolder);
                if (files.Length == 0) return 0;
                string file1 = files.Where(s => s.StartsWith(prefix)).OrderBy(s => s).Reverse().ToList()[0];
                // The six characters right after the prefix are the padded number.
                string ver = file1.Substring(prefix.Length, 6);
                return int.Parse(ver);
            } catch (Exception)
            {
                return 0;
            }
        }


        // .AddonPackages
        public static List<string> AllPackageNames()
        {
            string[] dirs = FileManagerSecure.GetDirectories(AddonPackages);
            // Removing AddonPackages.Length + 1 characters drops the root name and its separator,
            // leaving the folder name alone.
            return dirs.Select(d => d.Substring(AddonPackages.Length + 1)).ToList();
        }

        /// <summary>
        /// Depth-first: a folder's own files come before those of its subfolders. _scan fills the
        /// shared list in place.
        /// </summary>
        public static List<string> Scan(string folder)
        {
            List<string> collections = new List<string>();
            _scan(folder, collections);
            return collections;
        }
        // .AddonPackages\MiraTra.MiraTra.CLOTHING.get.8\Custom\Clothing
        private static void _scan(string folder, List<string> collections)
        {
            // Only names ending in ".json" are kept. The ordinal EndsWith test is case-sensitive.
            foreach (string f in FileManagerSecure.GetFiles(folder).Where(f => f.EndsWith(".json")))
            {
                collections.Add(f);
            }
            foreach (string d in FileManagerSecure.GetDirectories(folder))
            {
                _scan(d, collections);
            }
        }

        public static string GetLatestVARPath(string path)
        {
            // the path of latest version of the var file should be used.
            if (!path.Contains(".latest:") && path.Contains(":") && path.IndexOf(':') > 1)
            {
                string varFile = path.Substring(0, path.IndexOf(':'));
                string restPath = path.Substring(varFile.Length + 1);
                path = varFile.Substring(0, varFile.LastIndexOf('.')) + ".latest:" + restPath;
            }

            path = SuperController.singleton.NormalizeLoadPath(path);
            return path;
        }

        /// <summary>
        /// Returns a light copy holding only the id, on and type of each atom. Any read or parse
        /// failure is logged and yields null instead of throwing.
        /// </summary>
        public static JSONArray ReadAtoms(string path)
        {
            try
            {
                string allText = FileManagerSecure.ReadAllText(path);
                JSONClass N = JSON.Parse(allText).AsObject;
                JSONArray atoms = N["atoms"].AsArray;
                JSONArray result = new JSONArray();
                foreach (JSONClass atom in atoms)
                {
                    JSONClass a = new JSONClass();
                    a["id"] = atom["id"].Value;
                    a["on"] = atom["on"].Value;
                    a["type"] = atom["type"].Value;
                    result.Add(a);
                }
                return result;
            }
            catch (Exception e)
            {
                SuperController.LogError("Failed to read the scene: " + e.Message);
                return null;
            }
        }

        public static JSONClass GetAtom(string path, string name)
        {
            try
            {
                // Scenes inside MiraTra's own packages are taken from the embedded resource, not
                // read from disk.
                string allText = path.StartsWith(@"AddonPackages\MiraTra.MiraTra.") ?
                    Resource.MainScene : FileManagerSecure.ReadAllText(path);
                // SELF:/ references are resolved in the text before parsing, so the returned atom
                // carries real package names.
                string fixed_ = ReplaceSelf(path, allText);
                return GetAtomFromText(fixed_, name);
            }

            catch (Exception e)
            {
                SuperController.LogError("Failed to get info of atom: " + e.Message);
                return null;
            }
        }
        /// <summary>
        /// Returns the first atom whose id equals name exactly (ordinal, case-sensitive). Returns
        /// null when no id matches, and logs and returns null when parsing fails.
        /// </summary>
        public static JSONClass GetAtomFromText(string jsonStr, string name)
        {
            try
            {
                JSONClass N = JSON.Parse(jsonStr).AsObject;
                JSONArray atoms = N["atoms"].AsArray;
                foreach (JSONClass atom in atoms)
                {
                    string atomID = atom["id"].Value;
                    if (atomID.Equals(name))
                        return atom;
                }
                return null;
            }

            catch (Exception e)
            {
                SuperController.LogError("Failed to get info of atom: " + e.Message);
                return null;
            }
        }

        public static string FindPackageName(string path)
        {
            /* path looks like:
            AddonPackages\Creator.Package.4.var:\Saves\scene\example.json
            The package name (Creator.Package.4) is what SELF refers to inside the scene.
            */
            string head = @"AddonPackages\";
            int i = path.IndexOf(head);
            if (i == -1)
                return null;

            path = path.Substring(head.Length);
            int j = path.IndexOf(".var:\\");
            if (j == -1)
                return null;

            // For the example above, j is the index of ".var:\", so the result is
            // "Creator.Package.4".
            return path.Substring(0, j);
        }

        /// <summary>
        /// Every occurrence is replaced. For example, "SELF:/Custom/a.json" in a scene from
        /// Creator.Package.4 becomes "Creator.Package.4:/Custom/a.json".
        /// </summary>
        public static string ReplaceSelf(string path, string allText)
        {
            string packageName = FM.FindPackageName(path);
            return allText.Replace("SELF:/", packageName + ":/");
        }
    }
}
