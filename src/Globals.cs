using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

using MVR.FileManagement;
using MiraTra.Utils;
using UnityEngine.EventSystems;
using SimpleJSON;

namespace MiraTra
{
    /// <summary>
    /// Process-wide references set during Init; the UI helpers read manager from here.
    /// </summary>
    public static class Globals
    {
        public static MiraTra mvrScript { get; set; }
        public static MVRScriptUI manager { get; set; }
    }
}
