/*
 * Converts transforms, vectors and quaternions to and from JSON. Every written component is first
 * floored to three decimals and printed with invariant culture. There are two encodings. The plain
 * methods pack components into one comma-separated string, and the methods ending in 2 use a JSON
 * object keyed x, y, z (and w). Each writer has a reader of the same form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SimpleJSON;
using UnityEngine;

namespace MiraTra
{
    public class TransformUtils
    {
        /// <summary>
        /// Scale for roundDown: 1000 keeps three decimals, and 100 would keep two.
        /// </summary>
        public static int RoundDown = 1000;
        /// <summary>
        /// Floors toward negative infinity. With RoundDown 1000, 1.2349 becomes 1.234 and -1.2341
        /// becomes -1.235.
        /// </summary>
        public static float roundDown(float v)
        {
            return ((float)Math.Floor(v * RoundDown))/RoundDown;
        }

        /// <summary>
        /// Uses world-space position and rotation, not local values. JSONTransform sets them back
        /// in world space, without the precision lost beyond three decimals.
        /// </summary>
        public static SimpleJSON.JSONNode TransformJSON(Transform transform)
        {
            SimpleJSON.JSONNode data = SimpleJSON.JSONNode.Parse("{}");
            data["p"] = Vector3JSON(transform.position);
            data["r"] = QuaternionJSON(transform.rotation);
            return data;
        }
        public static void JSONTransform(Transform transform, SimpleJSON.JSONNode data)
        {
            // Expects p and r in the comma-string forms written by Vector3JSON and QuaternionJSON.
            transform.position = JSONVector3(data["p"]);
            transform.rotation = JSONQuaternion(data["r"]);
        }

        public static SimpleJSON.JSONNode Vector3JSON2(Vector3 v)
        {
            SimpleJSON.JSONNode s = SimpleJSON.JSONNode.Parse("{}");
            s["x"] = roundDown(v.x).ToString(CultureInfo.InvariantCulture);
            s["y"] = roundDown(v.y).ToString(CultureInfo.InvariantCulture);
            s["z"] = roundDown(v.z).ToString(CultureInfo.InvariantCulture);
            return s;
        }
        /// <summary>
        /// Produces "x,y,z", with invariant-culture numbers so JSONVector3 can split it.
        /// </summary>
        public static string Vector3JSON(Vector3 v)
        {
            List<string> l = new List<string>
            {
                roundDown(v.x).ToString(CultureInfo.InvariantCulture),
                roundDown(v.y).ToString(CultureInfo.InvariantCulture),
                roundDown(v.z).ToString(CultureInfo.InvariantCulture)
            };
            return String.Join(",", l.ToArray());
        }
        /// <summary>
        /// Reads the object form written by Vector3JSON2. Each value must parse as an
        /// invariant-culture float.
        /// </summary>
        public static Vector3 JSONVector32(SimpleJSON.JSONNode data)
        {
            return new Vector3(float.Parse(data["x"], CultureInfo.InvariantCulture), float.Parse(data["y"], CultureInfo.InvariantCulture), float.Parse(data["z"], CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Needs at least three comma-separated parts, and any extras are ignored. For example,
        /// "1.5,-0.25,2" gives (1.5, -0.25, 2).
        /// </summary>
        public static Vector3 JSONVector3(string data)
        {
            string[] ss = data.Split(',');
            return new Vector3(float.Parse(ss[0], CultureInfo.InvariantCulture), float.Parse(ss[1], CultureInfo.InvariantCulture), float.Parse(ss[2], CultureInfo.InvariantCulture));
        }

        public static SimpleJSON.JSONNode QuaternionJSON2(Quaternion q)
        {
            SimpleJSON.JSONNode s = SimpleJSON.JSONNode.Parse("{}");
            s["x"] = roundDown(q.x).ToString(CultureInfo.InvariantCulture);
            s["y"] = roundDown(q.y).ToString(CultureInfo.InvariantCulture);
            s["z"] = roundDown(q.z).ToString(CultureInfo.InvariantCulture);
            s["w"] = roundDown(q.w).ToString(CultureInfo.InvariantCulture);
            return s;
        }
        /// <summary>
        /// Order is x,y,z,w, matching the Quaternion constructor used in JSONQuaternion. Each
        /// component is floored on its own, so the result may not be exactly unit length.
        /// </summary>
        public static string QuaternionJSON(Quaternion q)
        {
            List<string> l = new List<string>
            {
                roundDown(q.x).ToString(CultureInfo.InvariantCulture),
                roundDown(q.y).ToString(CultureInfo.InvariantCulture),
                roundDown(q.z).ToString(CultureInfo.InvariantCulture),
                roundDown(q.w).ToString(CultureInfo.InvariantCulture)
            };
            return String.Join(",", l.ToArray());
        }
        public static Quaternion JSONQuaternion2(SimpleJSON.JSONNode data)
        {
            return new Quaternion(
                float.Parse(data["x"], CultureInfo.InvariantCulture),
                float.Parse(data["y"], CultureInfo.InvariantCulture),
                float.Parse(data["z"], CultureInfo.InvariantCulture),
                float.Parse(data["w"], CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Needs four parts in x,y,z,w order, as QuaternionJSON writes them.
        /// </summary>
        public static Quaternion JSONQuaternion(string data)
        {
            string[] ss = data.Split(',');
            return new Quaternion(
                float.Parse(ss[0], CultureInfo.InvariantCulture),
                float.Parse(ss[1], CultureInfo.InvariantCulture),
                float.Parse(ss[2], CultureInfo.InvariantCulture),
                float.Parse(ss[3], CultureInfo.InvariantCulture));
        }
    }
}
