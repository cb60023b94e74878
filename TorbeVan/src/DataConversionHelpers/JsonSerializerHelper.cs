/*
 * Converts objects to and from JSON with Newtonsoft.Json, writing dates in ISO 8601 form and enums
 * by name rather than number. Each call builds its own converter list, so calls share no state,
 * and text from Serialize reads back through Deserialize with enum names intact.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace TorbeVan.DataConversionHelpers
{
    public class JsonSerializerHelper
    {
        public static string Serialize(object o)
        {
            var settings = new JsonSerializerSettings();

            settings.Converters.Add(new IsoDateTimeConverter());
            settings.Converters.Add(new StringEnumConverter());

            // Only the converter list is passed on; the settings object serves just to hold it.
            return JsonConvert.SerializeObject(o, settings.Converters.ToArray());
        }

        public static JArray SerializeToArray(object o)
        {
            var settings = new JsonSerializerSettings();

            settings.Converters.Add(new IsoDateTimeConverter());
            settings.Converters.Add(new StringEnumConverter());

            var raw = JsonConvert.SerializeObject(o, settings.Converters.ToArray());

            // JArray.Parse throws unless the object serializes to a JSON array, such as a list; a
            // single object fails here.
            return JArray.Parse(raw);
        }

        public static T Deserialize<T>(string data)
        {
            var settings = new JsonSerializerSettings();

            settings.Converters.Add(new IsoDateTimeConverter());
            settings.Converters.Add(new StringEnumConverter());

            return JsonConvert.DeserializeObject<T>(data, settings.Converters.ToArray());
        }
    }
}
