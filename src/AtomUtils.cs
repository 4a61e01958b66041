using System.Collections.Generic;
using System.Linq;

namespace MiraTra
{
    public static class AtomUtils
    {
        /// <summary>
        /// The scene's atoms. Atoms that are off, CoreControl and [CameraRig] are left out unless
        /// their flag is set; Person atoms and atoms of other types are each kept only with theirs.
        /// </summary>
        public static List<Atom> GetAtoms(bool withOff, bool withCoreControl, bool withCameraRig, bool withPersons, bool withOthers)
        {
            return SuperController.singleton.GetAtoms().Where(a =>
                (withOff || a.on) &&
                (withCoreControl || a.uid != "CoreControl") &&
                (withCameraRig || a.uid != "[CameraRig]") &&
                (a.type == "Person" ? withPersons : withOthers)).ToList();
        }
    }
}
