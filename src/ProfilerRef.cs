/*
 * Static forwarder to a settable IProfiler; Begin and End do nothing while it is null.
 */
using UnityEngine;

public class ProfilerRef {

	public static IProfiler profiler = null;

	public ProfilerRef() {
	}
	public static void Begin( string str ) {
		if ( profiler != null ) {
			profiler.Begin( str );
		}
	}
	public static void End() {
		if ( profiler != null ) {
			profiler.End();
		}
	}
}
