// The maker's copy of Json.NET under its own namespace, bridged to the Newtonsoft.Json package.
using System;

namespace Quavarel.Newtonsoft.Json
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class JsonObjectAttribute : Attribute
    {
        public MemberSerialization MemberSerialization { get; }
        public JsonObjectAttribute(MemberSerialization memberSerialization) { MemberSerialization = memberSerialization; }
    }
}
