/*
 * Rotation deltas: Diff returns d with d*from == to, and Add applies d by left multiplication, so
 * from.Add(to.Diff(from)) yields to.
 */
using UnityEngine;

namespace MiraTra
{
    public static class QuaternionExtensions
    {
        public static Quaternion Diff(this Quaternion to, Quaternion from)
        {
            return to * Quaternion.Inverse(from);
        }

        public static Quaternion Add(this Quaternion start, Quaternion diff)
        {
            return diff * start;
        }
    }
}
