// Stand-in for the embedded browser the host game ships (namespace ZenFulcrum.EmbeddedBrowser; no
// registry serves it), and, for the host, the chat page inside it: the page calls the functions the
// plugin registered, and keeps each function the plugin calls on it and each URL it is sent to. The
// page answers each call with an empty string. Members the plugin calls only.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class JSONNode
    {
        readonly object value;
        readonly JSONNode[] items;

        JSONNode(object value, JSONNode[] items = null)
        {
            this.value = value;
            this.items = items;
        }

        public object Value => value;
        public JSONNode this[int index] => items[index];

        public static implicit operator JSONNode(string value) => new JSONNode(value);
        internal static JSONNode Array(IEnumerable<string> values) => new JSONNode(null, values.Select(v => (JSONNode)v).ToArray());
    }

    public delegate void JSFunction(JSONNode args);

    public class Promise<T>
    {
        readonly T value;
        Exception error;

        internal Promise(T value) { this.value = value; }

        public Promise<T> Then(Action<T> onResolved)
        {
            try { onResolved(value); }
            catch (Exception e) { error = e; }
            return this;
        }

        public void Catch(Action<Exception> onRejected)
        {
            if (error != null) onRejected(error);
        }
    }

    public class Browser : MonoBehaviour
    {
        /// <summary>
        /// For the host: what the page got, in order. Each entry is the function's name then its
        /// arguments; a page load is ("url", address, uid of the atom whose browser loads it).
        /// </summary>
        public static readonly List<string[]> page = new List<string[]>();
        readonly Dictionary<string, JSFunction> functions = new Dictionary<string, JSFunction>();
        string url;

        static void Record(params string[] entry)
        {
            lock (page) page.Add(entry);
        }

        public string Url
        {
            get => url;
            set { url = value; Record("url", value, transform.parent.gameObject.name); }
        }

        public void RegisterFunction(string name, JSFunction function) => functions[name] = function;

        public Promise<JSONNode> CallFunction(string name, params JSONNode[] arguments)
        {
            Record(new[] { name }.Concat(arguments.Select(a => a.Value as string)).ToArray());
            return new Promise<JSONNode>("");
        }

        /// <summary>For the host: the page calls a function the plugin registered.</summary>
        public void CallFromPage(string name, params string[] args) => functions[name](JSONNode.Array(args));
    }
}
