// The maker's copy of Json.NET under its own namespace, bridged to the Newtonsoft.Json package.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using NJ = global::Newtonsoft.Json;

namespace Quavarel.Newtonsoft.Json
{
    /// <summary>
    /// Forwards to the package's JsonConvert; the Formatting cast relies on both enums listing None
    /// then Indented in the same order.
    /// </summary>
    public static class JsonConvert
    {
        public static string SerializeObject(object value) => NJ.JsonConvert.SerializeObject(value);
        public static string SerializeObject(object value, Formatting formatting) => NJ.JsonConvert.SerializeObject(value, (NJ.Formatting)formatting);
        public static T DeserializeObject<T>(string value) => NJ.JsonConvert.DeserializeObject<T>(value);

        /// <summary>Makes every Json.NET call in this assembly honour this namespace's attributes.</summary>
        [ModuleInitializer]
        internal static void Bridge() => NJ.JsonConvert.DefaultSettings = () => new NJ.JsonSerializerSettings { ContractResolver = new AttributeResolver() };

        /// <summary>
        /// The package recognises only its own attribute types, so this resolver reads this
        /// namespace's JsonProperty, JsonIgnore and JsonObject attributes itself.
        /// </summary>
        class AttributeResolver : NJ.Serialization.DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                var marked = objectType.GetFields(all).Cast<MemberInfo>().Concat(objectType.GetProperties(all))
                    .Where(m => m.IsDefined(typeof(JsonPropertyAttribute), true)).ToList();
                // Under OptIn only members marked JsonProperty count; with no JsonObject attribute
                // the ?. gives null and the package's default choice applies.
                if (objectType.GetCustomAttribute<JsonObjectAttribute>(true)?.MemberSerialization == MemberSerialization.OptIn)
                    return marked;
                var members = base.GetSerializableMembers(objectType);
                // Adds marked members the default set left out, such as a private field with
                // JsonProperty, without duplicating ones already present.
                members.AddRange(marked.Except(members));
                return members;
            }

            protected override NJ.Serialization.JsonProperty CreateProperty(MemberInfo member, NJ.MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                var named = member.GetCustomAttribute<JsonPropertyAttribute>(true);
                if (named != null)
                {
                    // The attribute's name wins when given; a bare JsonProperty keeps the member's
                    // own name.
                    property.PropertyName = named.PropertyName ?? property.PropertyName;
                    property.Readable = property.Writable = true;
                }
                // Uses |= so JsonIgnore hides a member even when it is also marked JsonProperty.
                property.Ignored |= member.IsDefined(typeof(JsonIgnoreAttribute), true);
                return property;
            }
        }
    }
}
