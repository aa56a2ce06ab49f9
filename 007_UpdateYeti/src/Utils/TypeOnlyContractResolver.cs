/*
 * A Json.NET contract resolver that writes only properties declared directly on T; properties
 * declared on base or derived types are left out.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UpdateYeti.Utils {
    public class TypeOnlyContractResolver<T> : DefaultContractResolver {

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            // only serializer properties declared on T
            property.ShouldSerialize = i => property.DeclaringType == typeof(T);

            // ShouldSerialize governs writing only, so the property stays in the contract for
            // reading JSON.
            return property;
        }
    }
}
