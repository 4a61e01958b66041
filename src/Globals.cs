using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

using MVR.FileManagement;
using UnityEngine.EventSystems;
using SimpleJSON;

namespace MiraTra
{
    /// <summary>
    /// Process-wide references set during Init; the UI helpers read manager from here.
    /// </summary>
    public static partial class Globals
    {
    }
}
