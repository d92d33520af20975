// Stand-in for UnityStandardAssets.ImageEffects.Blur (Unity legacy Standard Assets image effect):
// a camera component that is switched on and off; the headless engine draws nothing to blur.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Blur : MonoBehaviour
	{
	}
}
