/*
 * Holds one shared map from integer codes to message strings, which starts out empty.
 */
using System.Collections.Generic;

namespace Quavarel
{
	public static class ErrorCodes
	{
		public static Dictionary<int, string> codes = new Dictionary<int, string>();
	}
}
