using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

namespace MiraTra
{
    public class TransformUtils
    {
        public static int RoundUp = 1000;
        /// <summary>
        /// This actually floors toward negative infinity, not up. With RoundUp 1000, 1.2349 becomes
        /// 1.234 and -1.2341 becomes -1.235.
        /// </summary>
        public static float roundUp(float v)
        {
            return ((float)Math.Floor(v * RoundUp))/RoundUp;
        }

        public static SimpleJSON.JSONNode TransformJSON(Transform transform)
        {
            SimpleJSON.JSONNode data = SimpleJSON.JSONNode.Parse("{}");
            data["p"] = Vector3JSON(transform.position);
            data["r"] = QuaternionJSON(transform.rotation);
            return data;
        }
        public static void JSONTransform(Transform transform, SimpleJSON.JSONNode data)
        {
            transform.position = JSONVector3(data["p"]);
            transform.rotation = JSONQuaternion(data["r"]);
        }

        public static SimpleJSON.JSONNode Vector3JSON2(Vector3 v)
        {
            SimpleJSON.JSONNode s = SimpleJSON.JSONNode.Parse("{}");
            s["x"] = roundUp(v.x).ToString();
            s["y"] = roundUp(v.y).ToString();
            s["z"] = roundUp(v.z).ToString();
            return s;
        }
        /// <summary>
        /// Produces "x,y,z". The result depends on the current culture, so a comma decimal
        /// separator would break the split in JSONVector3.
        /// </summary>
        public static string Vector3JSON(Vector3 v)
        {
            List<string> l = new List<string>
            {
                roundUp(v.x).ToString(),
                roundUp(v.y).ToString(),
                roundUp(v.z).ToString()
            };
            return String.Join(",", l.ToArray());
        }
        public static Vector3 JSONVector32(SimpleJSON.JSONNode data)
        {
            return new Vector3(float.Parse(data["x"]), float.Parse(data["y"]), float.Parse(data["z"]));
        }
        /// <summary>
        /// Expects exactly the comma-separated form written by Vector3JSON. Fewer than three parts
        /// throw.
        /// </summary>
        public static Vector3 JSONVector3(string data)
        {
            string[] ss = data.Split(',');
            return new Vector3(float.Parse(ss[0]), float.Parse(ss[1]), float.Parse(ss[2]));
        }

        public static SimpleJSON.JSONNode QuaternionJSON2(Quaternion q)
        {
            SimpleJSON.JSONNode s = SimpleJSON.JSONNode.Parse("{}");
            s["x"] = roundUp(q.x).ToString();
            s["y"] = roundUp(q.y).ToString();
            s["z"] = roundUp(q.z).ToString();
            s["w"] = roundUp(q.w).ToString();
            return s;
        }
        /// <summary>
        /// Rounded components can leave the quaternion slightly off unit length.
        /// </summary>
        public static string QuaternionJSON(Quaternion q)
        {
            List<string> l = new List<string>
            {
                roundUp(q.x).ToString(),
                roundUp(q.y).ToString(),
                roundUp(q.z).ToString(),
                roundUp(q.w).ToString()
            };
            return String.Join(",", l.ToArray());
        }
        public static Quaternion JSONQuaternion2(SimpleJSON.JSONNode data)
        {
            return new Quaternion(
                float.Parse(data["x"]),
                float.Parse(data["y"]),
                float.Parse(data["z"]),
                float.Parse(data["w"]));
        }
        public static Quaternion JSONQuaternion(string data)
        {
            string[] ss = data.Split(',');
            return new Quaternion(
                float.Parse(ss[0]),
                float.Parse(ss[1]),
                float.Parse(ss[2]),
                float.Parse(ss[3]));
        }
    }
}
