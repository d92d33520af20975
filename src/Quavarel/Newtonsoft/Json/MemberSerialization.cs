// The maker's copy of Json.NET under its own namespace, bridged to the Newtonsoft.Json package.
namespace Quavarel.Newtonsoft.Json
{
    public enum MemberSerialization { OptOut, OptIn, Fields }
}
