using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Garvifen.BusinessObjects.GenericPageProperties.Properties
{
    /// <summary>
    /// Reads a generic page field as the kind its "Type" names (a class of this namespace, e.g.
    /// "QrProperty"), so a list of Property from the server or from a variable keeps each field's
    /// own members. A missing or unknown kind reads as SimpleProperty. Writing is left to the
    /// default serializer, which also writes Type.
    /// </summary>
    public class PropertyJsonConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return typeof(Property).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            JObject json = JObject.Load(reader);

            string typeName = (string)json.GetValue(nameof(Property.Type), StringComparison.OrdinalIgnoreCase);

            Type type = string.IsNullOrEmpty(typeName)
                ? null
                : typeof(Property).Assembly.GetType(typeof(Property).Namespace + "." + typeName, false, true);

            if (type == null || !objectType.IsAssignableFrom(type))
            {
                type = objectType == typeof(Property) ? typeof(SimpleProperty) : objectType;
            }

            var property = (Property)Activator.CreateInstance(type);

            using (JsonReader propertyReader = json.CreateReader())
            {
                serializer.Populate(propertyReader, property);
            }

            return property;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
