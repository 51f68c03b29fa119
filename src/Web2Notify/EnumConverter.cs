/*
 * Reads an enum from JSON by parsing the token's text with Enum.Parse, ignoring case, and writes
 * it back as its integer value. For eAction, "notify" and "Notify" both give Notify, and a written
 * 3 reads back as Notify.
 */
using System;
using Newtonsoft.Json;

namespace ElbeNex.Web2Notify
{
	class EnumConverter<T> : JsonConverter where T : struct
	{
		public override bool CanConvert(Type objectType)
		{
			return typeof(T).IsAssignableFrom(objectType);
		}
	 
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
	                string value = reader.Value.ToString();
			return Enum.Parse(typeof(T), value, true);
		}
	 
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (!(value is T))
				throw new Exception("Unexpected value when converting enumeration.");
			
			var enumVal = (T)value;
			writer.WriteValue(Convert.ToInt32(enumVal));
		}
	} 
}
