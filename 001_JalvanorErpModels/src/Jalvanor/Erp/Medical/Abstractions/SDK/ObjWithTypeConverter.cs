/*
 * Keeps the runtime type of object-typed values across a Newtonsoft.Json round trip. Writing wraps
 * a value as an object that holds the type's full name and the value's normal serialization.
 * Reading loads the token, and when SiOutputKnownTypes.TryResolve knows that name, it turns the
 * value back into that type. ObjListWithTypeConverter reuses the same WriteItem and ReadItem for
 * every element, so list items and single values share one format.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Medical.Abstractions.SDK
{
    /// <summary>
    /// Writes an object payload as { "type": FullName, "value": ... } and reads it back as that
    /// type when SiOutputKnownTypes knows the name; an unknown name is read as plain JSON.
    /// </summary>
    public class ObjWithTypeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => true;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            WriteItem(writer, value, serializer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return ReadItem(JToken.Load(reader), serializer);
        }

        internal static void WriteItem(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null value becomes a bare JSON null with no wrapper, and ReadItem maps that null
            // token back to null.
            if (value == null) { writer.WriteNull(); return; }
            writer.WriteStartObject();
            writer.WritePropertyName("type");
            writer.WriteValue(value.GetType().FullName);
            writer.WritePropertyName("value");
            // The payload is written with the caller's serializer, so its settings apply inside
            // the value node.
            serializer.Serialize(writer, value);
            writer.WriteEndObject();
        }

        internal static object ReadItem(JToken token, JsonSerializer serializer)
        {
            if (token == null || token.Type == JTokenType.Null) return null;
            // An object is unwrapped only when it has both a type and a value property. For
            // example, { "type": "X", "value": 5 } with X unknown returns the JToken 5, while any
            // other token, such as a bare array, is returned exactly as loaded.
            if (token is JObject obj && obj.TryGetValue("type", out var typeName) && obj.TryGetValue("value", out var value))
            {
                var type = SiOutputKnownTypes.TryResolve((string)typeName);
                return type != null ? value.ToObject(type, serializer) : value;
            }
            return token;
        }
    }

    /// <summary>
    /// Same as ObjWithTypeConverter for a List&lt;object&gt;: each item keeps its own type name.
    /// </summary>
    public class ObjListWithTypeConverter : JsonConverter
    {
        /// <summary>
        /// This converter applies to List&lt;object&gt; and to types derived from it, not to other
        /// collection types.
        /// </summary>
        public override bool CanConvert(Type objectType) => typeof(List<object>).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null) { writer.WriteNull(); return; }
            writer.WriteStartArray();
            foreach (var item in (List<object>)value)
                ObjWithTypeConverter.WriteItem(writer, item, serializer);
            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            // A token that is not an array yields null rather than an empty list, so a JSON object
            // in this slot reads as null.
            if (token.Type != JTokenType.Array) return null;
            var list = new List<object>();
            foreach (var item in token)
                list.Add(ObjWithTypeConverter.ReadItem(item, serializer));
            return list;
        }
    }
}
