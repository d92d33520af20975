/*
 * Spins its GameObject each frame by _rotationSpeed degrees per second about each local axis,
 * scaled by frame time.
 */
using UnityEngine;

namespace Quavarel {
    public class RotatingObject : MonoBehaviour {
        [SerializeField] Vector3 _rotationSpeed = Vector3.zero;

        void Update() {
            transform.Rotate(_rotationSpeed * Time.deltaTime);
        }
    }
}
