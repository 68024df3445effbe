// Stand-in for LitJson's JsonMapper, JsonReader and JsonException (parsing handed on to System.Text.Json).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace LitJson
{
    /// <summary>
    /// Parsing goes through System.Text.Json and is turned into JsonData, or into typed objects by
    /// its serializer. Writing walks dictionaries and lists recursively and sends each piece
    /// through JsonWriter.
    /// </summary>
    public class JsonException : Exception
    {
        public JsonException(string message, Exception inner) : base(message, inner) { }
    }

    public class JsonReader
    {
        internal readonly TextReader Reader;
        public JsonReader(TextReader reader) { Reader = reader; }
    }

    public static class JsonMapper
    {
        public static JsonData ToObject(JsonReader reader) => ToObject(reader.Reader.ReadToEnd());

        public static JsonData ToObject(string json)
        {
            // Parsing uses System.Text.Json's defaults, which reject comments and single-quoted
            // strings. LitJson's reader accepts both by default.
            try { using (var doc = JsonDocument.Parse(json)) return From(doc.RootElement); }
            catch (System.Text.Json.JsonException e) { throw new JsonException(e.Message, e); }
        }

        public static T ToObject<T>(string json)
        {
            // System.Text.Json maps only public properties, matched case-sensitively by default.
            // LitJson also fills public fields.
            try { return JsonSerializer.Deserialize<T>(json); }
            catch (System.Text.Json.JsonException e) { throw new JsonException(e.Message, e); }
        }

        // Integral numbers are Int if they fit, else Long; other numbers Double. JSON null is a C# null.
        static JsonData From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = new JsonData(JsonType.Object);
                    foreach (var p in e.EnumerateObject()) o[p.Name] = From(p.Value);
                    return o;
                case JsonValueKind.Array:
                    var a = new JsonData(JsonType.Array);
                    foreach (var x in e.EnumerateArray()) ((IList)a).Add(From(x));
                    return a;
                case JsonValueKind.String: return new JsonData(e.GetString());
                case JsonValueKind.Number:
                    return e.TryGetInt32(out int i) ? new JsonData(JsonType.Int, i)
                        : e.TryGetInt64(out long l) ? new JsonData(JsonType.Long, l) : new JsonData(JsonType.Double, e.GetDouble());
                case JsonValueKind.True: case JsonValueKind.False: return new JsonData(JsonType.Boolean, e.GetBoolean());
                default: return null;
            }
        }

        public static string ToJson(object obj)
        {
            var sb = new StringBuilder();
            ToJson(obj, new JsonWriter(sb));
            return sb.ToString();
        }

        public static void ToJson(object obj, JsonWriter writer)
        {
            object o = obj is JsonData d ? d.Inner : obj;
            if (o is IDictionary dict)
            {
                writer.WriteObjectStart();
                foreach (DictionaryEntry entry in dict) { writer.WritePropertyName((string)entry.Key); ToJson(entry.Value, writer); }
                writer.WriteObjectEnd();
            }
            else if (o is IList list)
            {
                writer.WriteArrayStart();
                foreach (object x in list) ToJson(x, writer);
                writer.WriteArrayEnd();
            }
            else if (o == null || o is string) writer.Write((string)o);
            else if (o is bool b) writer.Value(b ? "true" : "false");
            else if (o is double n)
            {
                string s = n.ToString("R", CultureInfo.InvariantCulture);
                writer.Value(s.Contains('.') || s.Contains('E') ? s : s + ".0");
            }
            else writer.Value(Convert.ToString(o, CultureInfo.InvariantCulture));
        }
    }
}
