// The maker's copy of Json.NET under its own namespace, bridged to the Newtonsoft.Json package.
namespace Quavarel.Newtonsoft.Json.Linq
{
    public class JObject : global::Newtonsoft.Json.Linq.JObject
    {
        public JObject(params object[] content) : base(content) { }
    }
}
