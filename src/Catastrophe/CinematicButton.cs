using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// The button of the arena's cinematic view; CoinDropper2 finds it in the main scene.
    /// </summary>
    public class CinematicButton : MonoBehaviour
    {
    }
}
