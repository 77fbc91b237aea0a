// Stand-in for JsonDotNet.Extras.CustomConverters (Json .NET for Unity), not the real package: a Vector3 as {"x", "y", "z"}.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace JsonDotNet.Extras.CustomConverters
{
	public class Vector3Converter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(Vector3);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JObject obj = JObject.Load(reader);
			return new Vector3((float)obj["x"], (float)obj["y"], (float)obj["z"]);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			Vector3 v = (Vector3)value;
			writer.WriteStartObject();
			writer.WritePropertyName("x");
			writer.WriteValue(v.x);
			writer.WritePropertyName("y");
			writer.WriteValue(v.y);
			writer.WritePropertyName("z");
			writer.WriteValue(v.z);
			writer.WriteEndObject();
		}
	}
}
