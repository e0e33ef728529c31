/*
 * Adapts a Json.NET JsonSerializer to RestSharp's ISerializer and IDeserializer, so request bodies
 * and responses use the JSON settings passed in.
 */
using System.IO;
using Newtonsoft.Json;
using RestSharp.Deserializers;
using RestSharp.Serializers;

namespace Network.ServiceClients.Base
{
    public class NewtonsoftJsonSerializer : ISerializer, IDeserializer
    {
        private readonly JsonSerializer _serializer;
        public NewtonsoftJsonSerializer(JsonSerializer serializer)
        {
            _serializer = serializer;
        }

        /// <summary>
        /// The setter ignores its value, so the content type is always application/json.
        /// </summary>
        public string ContentType { get { return "application/json"; } set { } }
        public string DateFormat { get; set; }
        public string Namespace { get; set; }
        public string RootElement { get; set; }
        public string Serialize(object obj)
        {
            using (var stringWriter = new StringWriter())
            {
                using (var jsonTextWriter = new JsonTextWriter(stringWriter))
                {
                    _serializer.Serialize(jsonTextWriter, obj);
                    // The text is read from the StringWriter inside the inner using, before the
                    // writers are disposed.
                    return stringWriter.ToString();
                }
            }
        }

        public T Deserialize<T>(RestSharp.IRestResponse response)
        {
            // Parses the raw response body text with the configured serializer's settings.
            using (var stringReader = new StringReader(response.Content))
            {
                using (var jsonTextReader = new JsonTextReader(stringReader))
                {
                    return _serializer.Deserialize<T>(jsonTextReader);
                }
            }
        }

        /// <summary>
        /// Builds a new instance on each access. Its settings omit null-valued properties from the
        /// JSON it writes.
        /// </summary>
        public static NewtonsoftJsonSerializer Default
        {
            get
            {
                return new NewtonsoftJsonSerializer(new JsonSerializer
                {
                    NullValueHandling = NullValueHandling.Ignore,
                });
            }
        }
    }
}
