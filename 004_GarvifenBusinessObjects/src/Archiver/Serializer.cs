using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Archiver
{
    /// <summary>
    /// Reads objects that a validation reply leaves as JSON text in a service variable
    /// (the entertainment show list, place, periods, hall).
    /// </summary>
    public static class Serializer
    {
        /// <summary>The object the text holds; default for null or empty text.</summary>
        public static T ExtractObject<T>(string text)
        {
            return string.IsNullOrEmpty(text) ? default(T) : JsonConvert.DeserializeObject<T>(text);
        }
    }
}
