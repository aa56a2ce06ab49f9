/*
 * A Json.NET contract resolver that hides properties from serialization. A property declared
 * directly on T is skipped unless its name is whitelisted, and a property named in the ignore list
 * is skipped on any declaring type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UpdateYeti.Utils {
    public class DerivedTypeFilterContractResolver<T> : DefaultContractResolver {
        public List<string> ignorePropertyNames = new List<string> { "ExePaths", "FileSize"};
        public List<string> WhiteListPropertyNames = new List<string> { "LinkedServerInfo" };

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
            var property = base.CreateProperty(member, memberSerialization);
            // && binds tighter than ||. A LinkedServerInfo property declared on T is therefore
            // written, while FileSize is dropped on any type.
            if (!WhiteListPropertyNames.Contains(property.PropertyName) && property.DeclaringType == typeof(T) || ignorePropertyNames.Contains(property.PropertyName)) {
                property.ShouldSerialize = instance => {
                    return false;
                };
            }

            return property;
        }
    }
}
