// Replacement for the SimpleJSON library: JSON.Parse and the JSONNode members that
// LocalizationManager uses (Keys, string indexer, Value, conversion to string),
// with the parsing done by System.Text.Json.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            using (JsonDocument doc = JsonDocument.Parse(text))
                return new JSONNode(doc.RootElement.Clone());
        }
    }

    public class JSONNode
    {
        private readonly JsonElement element;

        internal JSONNode(JsonElement element) { this.element = element; }

        // Member names of an object, in file order; nothing for other kinds.
        public IEnumerable<string> Keys =>
            element.ValueKind == JsonValueKind.Object
                ? element.EnumerateObject().Select(p => p.Name).ToList()
                : new List<string>();

        // A missing key (or indexing a non-object) gives null.
        public JSONNode this[string key] =>
            element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out JsonElement child)
                ? new JSONNode(child)
                : null;

        // Text of a string, the literal of a number or boolean, "" for null, objects and arrays.
        public string Value
        {
            get
            {
                switch (element.ValueKind)
                {
                    case JsonValueKind.String: return element.GetString();
                    case JsonValueKind.Number:
                    case JsonValueKind.True:
                    case JsonValueKind.False: return element.GetRawText();
                    default: return "";
                }
            }
        }

        public static implicit operator string(JSONNode node) => node?.Value;

        public override string ToString() => element.GetRawText();
    }
}
