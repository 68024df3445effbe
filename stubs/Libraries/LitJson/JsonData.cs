// Stand-in for LitJson's JsonData and JsonType (a JSON value that is also a list or a dictionary).
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace LitJson
{
    /// <summary>
    /// JsonData holds one JSON value. A fresh instance takes the kind it is first used as.
    /// JsonMapper fills instances from System.Text.Json and writes them back out through
    /// JsonWriter.
    /// </summary>
    public enum JsonType { None, Object, Array, String, Int, Long, Double, Boolean }

    public class JsonData : IList, IDictionary
    {
        JsonType type;
        object val;
        List<JsonData> arr;
        OrderedDictionary<string, JsonData> obj;

        public JsonData() { }
        public JsonData(string value) : this(JsonType.String, value) { }
        internal JsonData(JsonType t, object value = null) { Be(t); val = value; }

        // A fresh value becomes what it is first used as.
        JsonData Be(JsonType t)
        {
            if (type != JsonType.None) return this;
            type = t;
            if (t == JsonType.Array) arr = new List<JsonData>();
            if (t == JsonType.Object) obj = new OrderedDictionary<string, JsonData>();
            return this;
        }
        IList L => Be(JsonType.Array).arr;
        IDictionary D => Be(JsonType.Object).obj;
        internal object Inner => (object)obj ?? (object)arr ?? val;

        public JsonType GetJsonType() => type;
        /// <summary>
        /// LitJson also offers IsArray, IsBoolean and IsString, which this stub lacks.
        /// </summary>
        public bool IsInt => type == JsonType.Int;
        public bool IsLong => type == JsonType.Long;
        public bool IsDouble => type == JsonType.Double;
        public bool IsObject => type == JsonType.Object;
        public ICollection<string> Keys => Be(JsonType.Object).obj.Keys;
        public int Count => ((ICollection)arr ?? obj).Count;
        public JsonData this[string key] { get => obj[key]; set => Be(JsonType.Object).obj[key] = value; }
        /// <summary>
        /// This index is read-only, while LitJson's can also set an element.
        /// </summary>
        public JsonData this[int index] => arr[index];

        /// <summary>
        /// Only string converts implicitly here. LitJson's JsonData also converts implicitly from
        /// bool, int, long and double.
        /// </summary>
        public static implicit operator JsonData(string value) => new JsonData(value);
        public static explicit operator int(JsonData d) => (int)d.val;
        public static explicit operator long(JsonData d) => d.val is int i ? i : (long)d.val;
        public static explicit operator double(JsonData d) => (double)d.val;
        public static explicit operator string(JsonData d) => (string)d.val;

        public string ToJson() => JsonMapper.ToJson(this);
        public override string ToString() => type >= JsonType.String ? System.Convert.ToString(val, CultureInfo.InvariantCulture) : "JsonData " + type;

        object IList.this[int i] { get => L[i]; set => L[i] = value; }
        int IList.Add(object v) => L.Add(v);
        void IList.Clear() => L.Clear();
        bool IList.Contains(object v) => L.Contains(v);
        int IList.IndexOf(object v) => L.IndexOf(v);
        void IList.Insert(int i, object v) => L.Insert(i, v);
        void IList.Remove(object v) => L.Remove(v);
        void IList.RemoveAt(int i) => L.RemoveAt(i);
        bool IList.IsFixedSize => L.IsFixedSize;
        bool IList.IsReadOnly => L.IsReadOnly;
        object IDictionary.this[object k] { get => this[(string)k]; set => D[k] = value; }
        void IDictionary.Add(object k, object v) => D.Add(k, v);
        void IDictionary.Clear() => D.Clear();
        bool IDictionary.Contains(object k) => D.Contains(k);
        void IDictionary.Remove(object k) => D.Remove(k);
        bool IDictionary.IsFixedSize => D.IsFixedSize;
        bool IDictionary.IsReadOnly => D.IsReadOnly;
        ICollection IDictionary.Keys => D.Keys;
        ICollection IDictionary.Values => D.Values;
        IDictionaryEnumerator IDictionary.GetEnumerator() => D.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => arr != null ? L.GetEnumerator() : D.GetEnumerator();
        void ICollection.CopyTo(System.Array a, int i) => ((ICollection)arr ?? obj).CopyTo(a, i);
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
    }
}
