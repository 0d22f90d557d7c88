// Stand-in for the SimpleJson library, which NuGet does not serve: DeserializeObject and
// JsonObject, parsing with System.Text.Json. Objects become JsonObject, arrays List<object>,
// numbers long or double.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace SimpleJson
{
    public class JsonObject : Dictionary<string, object> { }

    public static class SimpleJson
    {
        public static object DeserializeObject(string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json)) return Convert(document.RootElement);
        }

        private static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    JsonObject obj = new JsonObject();
                    foreach (JsonProperty p in e.EnumerateObject()) obj[p.Name] = Convert(p.Value);
                    return obj;
                case JsonValueKind.Array: return e.EnumerateArray().Select(Convert).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
