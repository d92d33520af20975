using System.Runtime.InteropServices;
using Quavarel.Newtonsoft.Json;

namespace Quavarel
{
    /// <summary>
    /// 64 bits read either as a double or as a long (the same memory), so a value can be masked
    /// with integer operations. Serialized as the long only, which keeps every bit.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct KoDataUnion64
    {
        [FieldOffset(0)]
        [JsonIgnore]
        public double float64;

        [FieldOffset(0)]
        public long sint64;
    }
}
