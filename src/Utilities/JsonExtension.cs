/*
 * Serializes any object to JSON text with Newtonsoft.Json's default settings.
 */
using Newtonsoft.Json;

namespace LinkageDesktop.Utilities
{
    public static class JsonExtension
    {
        public static string JsonEncode(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
