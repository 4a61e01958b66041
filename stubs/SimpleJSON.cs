// Stand-in for SimpleJSON, the JSON library the host game ships (no registry serves it): a JSON
// reader and writer with the members the plugin calls. Scalars are held as strings and written as
// strings; a missing key, or a JSON null, reads as a node that == null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text) => JSONNode.Parse(text);
    }

    public class JSONNode
    {
        public virtual JSONNode this[string key]
        {
            get => JSONMissing.Node;
            // Setting a key on a node that is not an object throws in this stub, while in
            // SimpleJSON a plain node ignores the set and the node given for a missing key creates
            // an object and attaches it to its parent.
            set => throw new InvalidOperationException("Not a JSON object");
        }

        public virtual string Value => "";
        public virtual int Count => 0;
        /// <summary>
        /// This stub reads the value as a double and truncates it, so "1.7" gives 1, where
        /// SimpleJSON parses an int and gives 0 for such text.
        /// </summary>
        public int AsInt => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (int)d : 0;
        /// <summary>
        /// Text other than true or false falls back to AsInt in this stub, so "0" and "yes" give
        /// false, where SimpleJSON gives true for any non-empty text.
        /// </summary>
        public bool AsBool => bool.TryParse(Value, out var b) ? b : AsInt != 0;
        public JSONClass AsObject => this as JSONClass;
        public JSONArray AsArray => this as JSONArray;

        public static implicit operator JSONNode(string s) => s == null ? null : new JSONData(s);
        public static implicit operator string(JSONNode n) => n == null ? null : n.Value;

        static bool IsNull(object o) => o is null || o is JSONMissing;
        public static bool operator ==(JSONNode a, object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(JSONNode a, object b) => !(a == b);

        /// <summary>A node equals a string that is its JSON text.</summary>
        public override bool Equals(object o) => o is string s ? ToString() == s : this == o;
        public override int GetHashCode() => base.GetHashCode();

        public static JSONNode Parse(string text)
        {
            var reader = new Reader(text);
            var node = reader.Read();
            reader.End();
            return node;
        }

        internal static string Quote(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.Append('"').ToString();
        }

        internal static string Write(JSONNode n) => n is null ? "null" : n.ToString();
    }

    public class JSONData : JSONNode
    {
        readonly string value;
        public JSONData(string value) { this.value = value; }
        public override string Value => value;
        public override string ToString() => Quote(value);
    }

    class JSONMissing : JSONNode
    {
        public static readonly JSONMissing Node = new JSONMissing();
        public override string ToString() => "null";
    }

    public class JSONClass : JSONNode
    {
        readonly List<string> keys = new List<string>();
        readonly Dictionary<string, JSONNode> items = new Dictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            get => items.TryGetValue(key, out var n) ? n : JSONMissing.Node;
            set
            {
                if (!items.ContainsKey(key)) keys.Add(key);
                items[key] = value;
            }
        }

        public void Add(string key, JSONNode item) => this[key] = item;
        public bool HasKey(string key) => items.ContainsKey(key);
        public IEnumerable<string> Keys => keys.ToArray();
        public override int Count => keys.Count;
        public override string ToString() => "{" + string.Join(",", keys.ConvertAll(k => Quote(k) + ":" + Write(items[k]))) + "}";
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        readonly List<JSONNode> items = new List<JSONNode>();

        public void Add(JSONNode item) => items.Add(item);
        public override int Count => items.Count;
        public IEnumerator<JSONNode> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => "[" + string.Join(",", items.ConvertAll(Write)) + "]";
    }

    class Reader
    {
        readonly string text;
        int at;

        public Reader(string text) { this.text = text ?? ""; }

        Exception Error(string what) => new FormatException($"JSON: {what} at {at}");

        char Next()
        {
            while (at < text.Length && char.IsWhiteSpace(text[at])) at++;
            if (at == text.Length) throw Error("unexpected end");
            return text[at];
        }

        void Expect(char c)
        {
            if (Next() != c) throw Error($"expected '{c}'");
            at++;
        }

        public void End()
        {
            while (at < text.Length && char.IsWhiteSpace(text[at])) at++;
            if (at < text.Length) throw Error("unexpected text");
        }

        public JSONNode Read()
        {
            switch (Next())
            {
                case '{':
                    var obj = new JSONClass();
                    at++;
                    if (Next() == '}') { at++; return obj; }
                    do
                    {
                        var key = ReadString();
                        Expect(':');
                        obj[key] = Read();
                    } while (Separator('}'));
                    return obj;
                case '[':
                    var arr = new JSONArray();
                    at++;
                    if (Next() == ']') { at++; return arr; }
                    do arr.Add(Read()); while (Separator(']'));
                    return arr;
                case '"':
                    return new JSONData(ReadString());
                default:
                    var start = at;
                    while (at < text.Length && ",:]} \t\r\n".IndexOf(text[at]) < 0) at++;
                    var word = text.Substring(start, at - start);
                    if (word == "null") return JSONMissing.Node;
                    if (word == "true" || word == "false" || double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                        return new JSONData(word);
                    at = start;
                    throw Error($"unexpected '{word}'");
            }
        }

        // After an item: true on ',', false on the closing bracket.
        bool Separator(char close)
        {
            var c = Next();
            at++;
            if (c == ',') return true;
            if (c == close) return false;
            at--;
            throw Error($"expected ',' or '{close}'");
        }

        string ReadString()
        {
            Expect('"');
            var sb = new StringBuilder();
            while (true)
            {
                if (at >= text.Length) throw Error("unterminated string");
                var c = text[at++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (at >= text.Length) throw Error("unterminated string");
                var e = text[at++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (at + 4 > text.Length) throw Error("bad escape");
                        sb.Append((char)int.Parse(text.Substring(at, 4), NumberStyles.HexNumber));
                        at += 4;
                        break;
                    default: sb.Append(e); break;
                }
            }
        }
    }
}
