// Stand-in for engine namespaces the game imports but takes nothing from (headless engine): one internal placeholder type each.
namespace UnityEngine.Assertions { internal static class Placeholder { } }
namespace UnityEngine.Experimental.U2D { internal static class Placeholder { } }
namespace UnityEngine.Analytics { internal static class Placeholder { } }
namespace UnityEditor { internal static class Placeholder { } }
