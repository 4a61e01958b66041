/*
 * Holds static references, shared process-wide, to the MiraTra script, the plugin manager and the
 * app, plus a VR flag.
 */
using UnityEngine;

namespace MiraTra
{
    public static partial class Globals
    {
        public static MiraTra mvrScript;
        public static MVRPluginManager manager;
        public static App app;
        public static bool isVREnabled;
    }
}
