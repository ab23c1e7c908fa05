/*
 * Lets Json.NET deserialize abstract project DTO types. A converter inspects which fields a JSON
 * object contains and picks the concrete class from them. JsonCreationConverter loads the object,
 * asks the subclass's Create for an empty instance, then lets the serializer fill its properties.
 * The two subclasses choose between map-layer types and between TOC group and layer items.
 */
using Welnevel.Ted.Common.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Welnevel.Ted.Editor.Helpers
{
	/// <summary>
	/// Originally from http://stackoverflow.com/questions/8030538/how-to-implement-custom-jsonconverter-in-json-net, adapted for .NET 4.0
	/// </summary>
	public abstract class JsonCreationConverter<T> : JsonConverter
	{
		protected abstract T Create(Type objectType, JObject jObject);

		public override bool CanConvert(Type objectType)
		{
			return typeof(T).IsAssignableFrom(objectType);
		}

		/// <summary>
		/// The whole object is buffered as a JObject, so its fields can be inspected before any
		/// property is populated.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JObject jObject = JObject.Load(reader);

			T target = Create(objectType, jObject);
			serializer.Populate(jObject.CreateReader(), target);
			return target;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotImplementedException();
		}
		
		protected bool FieldExists(string fieldName, JObject jObject)
		{
			JToken value;
			// Field names match regardless of case.
			return jObject.TryGetValue(fieldName, StringComparison.InvariantCultureIgnoreCase, out value);
		}
	}

	class ProjectLayerJsonConverter : JsonCreationConverter<ProjectLayerDTO>
	{
		protected override ProjectLayerDTO Create(Type objectType, JObject jObject)
		{
			// fileName is tested before url, so an object with both becomes a ProjectLayerMpkDTO.
			if (FieldExists("fileName", jObject))
			{
				return new ProjectLayerMpkDTO();
			}

			if (FieldExists("url", jObject))
			{
				return new ProjectLayerMapServiceDTO();
			}

			throw new NotImplementedException("Je potřeba doimplementovat podporu parsování dalšího typu mapové vrstvy pro TOC!");
		}
	}

	class TocItemJsonConverter : JsonCreationConverter<ProjectTocItemDTO>
	{
		protected override ProjectTocItemDTO Create(Type objectType, JObject jObject)
		{
			// items wins over layerId, so an object with both is read as a group.
			if (FieldExists("items", jObject))
			{
				return new ProjectTocGroupDTO();
			}

			if (FieldExists("layerId", jObject))
			{
				return new ProjectTocLayerDTO();
			}

			throw new NotImplementedException("Je potřeba doimplementovat podporu parsování dalšího typu položky pro TOC!");
		}
	}
}
