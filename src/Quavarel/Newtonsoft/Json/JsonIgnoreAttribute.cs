// The maker's copy of Json.NET under its own namespace, bridged to the Newtonsoft.Json package.
using System;

namespace Quavarel.Newtonsoft.Json
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class JsonIgnoreAttribute : Attribute { }
}
