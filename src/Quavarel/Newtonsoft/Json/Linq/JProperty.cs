// The maker's copy of Json.NET under its own namespace, bridged to the Newtonsoft.Json package.
namespace Quavarel.Newtonsoft.Json.Linq
{
    public class JProperty : global::Newtonsoft.Json.Linq.JProperty
    {
        public JProperty(string name, object content) : base(name, content) { }
    }
}
