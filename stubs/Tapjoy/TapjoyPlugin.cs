// Stand-in for the legacy Tapjoy plugin namespace TapjoyPlugin (Tapjoy Unity plugin before v11):
// the code imports it but uses nothing from it.
namespace TapjoyPlugin
{
	internal static class LegacyTapjoyPlugin
	{
	}
}
