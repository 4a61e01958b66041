// Stand-in for the host game's file manager (MVR.FileManagement, MVR.FileManagementSecure): files in
// the host's folder, the current directory. Paths come and go with backslashes; a package path
// (AddonPackages\<Creator>.<Name>.<N>.var:\<path> or <Creator>.<Name>.<N>:/<path>) reads the package
// folder AddonPackages/<Creator>.<Name>.<N>/<path>. Members the plugin calls only.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace MVR.FileManagement
{
    public class FileEntry { }
}

namespace MVR.FileManagementSecure
{
    public static class FileManagerSecure
    {
        static readonly Regex PackagePath = new Regex(@"^(?:AddonPackages[\\/])?([^\\/:]+?)(?:\.var)?:[\\/]+(.*)$");

        static string Local(string path)
        {
            var m = PackagePath.Match(path);
            if (m.Success) path = "AddonPackages/" + m.Groups[1].Value + "/" + m.Groups[2].Value;
            return path.Replace('\\', '/');
        }

        static string[] Named(string dir, string[] paths) =>
            paths.Select(p => dir + "\\" + Path.GetFileName(p)).OrderBy(p => p, StringComparer.Ordinal).ToArray();

        public static bool DirectoryExists(string path) => Directory.Exists(Local(path));
        public static void CreateDirectory(string path) => Directory.CreateDirectory(Local(path));
        public static bool FileExists(string path, bool onlySystemFiles = false) => File.Exists(Local(path));
        public static string ReadAllText(string path) => File.ReadAllText(Local(path));
        public static void WriteAllText(string path, string text) => File.WriteAllText(Local(path), text);
        public static string[] GetFiles(string dir) => Named(dir, Directory.GetFiles(Local(dir)));
        public static string[] GetDirectories(string dir) => Named(dir, Directory.GetDirectories(Local(dir)));
    }
}
