/*
 * Reads a bearer token from JSON into a BearerToken. The serializer first fills any mapped
 * properties, then the access token, token type, issue time and expiry time are set from fixed
 * JSON field names. Writing back to JSON is not supported.
 */
namespace Welnevel.Ted.Editor.Helpers
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using Welnevel.Ted.Editor.Authentication;

    internal class BearerTokenJsonConverter : JsonConverter
    {
        #region Methods

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            // The object is loaded once so it can be read twice, through Populate and by field
            // name; all four named fields must be present.
            var jObject = JObject.Load(reader);
            var value = new BearerToken();

            serializer.Populate(jObject.CreateReader(), value);

            var accessToken = jObject["access_token"];
            var tokenType = jObject["token_type"];
            var issuedField = jObject[".issued"];
            var expiresField = jObject[".expires"];

            value.AccessToken = accessToken.Value<string>();
            value.TokenType = tokenType.Value<string>();
            value.Expires = expiresField.Value<DateTime>();
            value.Issued = issuedField.Value<DateTime>();

            return value;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(BearerToken).IsAssignableFrom(objectType);
        }
        #endregion
    }
}
