using UnityEngine;

namespace Quavarel
{
    /// <summary>
    /// A round outline effect around a UI graphic, shown while enabled.
    /// </summary>
    public class CircleOutline : MonoBehaviour
    {
    }
}
