// Stand-in for LitJson's JsonWriter (compact JSON onto a TextWriter; strings escaped by System.Text.Json).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace LitJson
{
    /// <summary>
    /// Writes compact JSON only, with no PrettyPrint. It checks no nesting and has no long, bool or
    /// double overloads, unlike LitJson's writer. The hasValue stack decides where commas go.
    /// </summary>
    public class JsonWriter
    {
        readonly Stack<bool> hasValue = new Stack<bool>();  // one entry per open object or array
        bool afterName;

        public JsonWriter(StringBuilder sb) : this(new StringWriter(sb, CultureInfo.InvariantCulture)) { }
        public JsonWriter(TextWriter writer) { TextWriter = writer; }
        public TextWriter TextWriter { get; }

        internal void Value(string raw)
        {
            if (afterName) afterName = false;
            else if (hasValue.Count > 0)
            {
                if (hasValue.Pop()) TextWriter.Write(',');
                hasValue.Push(true);
            }
            TextWriter.Write(raw);
        }

        void Open(string c) { Value(c); hasValue.Push(false); }
        void Close(string c) { hasValue.Pop(); TextWriter.Write(c); }
        public void WriteObjectStart() => Open("{");
        public void WriteObjectEnd() => Close("}");
        public void WriteArrayStart() => Open("[");
        public void WriteArrayEnd() => Close("]");
        public void WritePropertyName(string name) { Value(JsonSerializer.Serialize(name) + ":"); afterName = true; }
        public void Write(string value) => Value(value == null ? "null" : JsonSerializer.Serialize(value));
        public void Write(int value) => Value(value.ToString(CultureInfo.InvariantCulture));
    }
}
