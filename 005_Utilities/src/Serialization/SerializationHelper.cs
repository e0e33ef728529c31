using Newtonsoft.Json;

namespace Utilities.Serialization
{
    /// <summary>
    /// JSON text for objects stored in the database (Newtonsoft.Json).
    /// </summary>
    public static class SerializationHelper
    {
        public static string Serialize<T>(T value)
        {
            return value == null ? null : JsonConvert.SerializeObject(value);
        }

        public static T Deserialize<T>(string text)
        {
            return string.IsNullOrEmpty(text) ? default(T) : JsonConvert.DeserializeObject<T>(text);
        }
    }
}
