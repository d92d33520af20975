using UnityEngine;

namespace Catastrophe
{
	/// <summary>
	/// Names the part of the UI its children are in (e.g. "Pip2" for the second showcase page), for
	/// the analytics of clicks inside it.
	/// </summary>
	public class AnalyticUILocation : MonoBehaviour
	{
		public string analyticLocation;
	}
}
