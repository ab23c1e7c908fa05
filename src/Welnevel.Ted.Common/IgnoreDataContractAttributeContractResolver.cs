using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Welnevel.Ted.Common
{
    /// <summary>
    /// Serialises every public property by its own name, as if the type carried no [DataContract]:
    /// [DataMember] neither selects members nor renames them. [JsonIgnore] still applies.
    /// </summary>
    public class IgnoreDataContractAttributeContractResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            return base.CreateProperties(type, MemberSerialization.OptOut);
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            property.PropertyName = ResolvePropertyName(member.Name);
            return property;
        }
    }
}
