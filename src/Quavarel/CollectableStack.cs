using UnityEngine;

namespace Quavarel
{
    /// <summary>
    /// A stack of coins waiting to be collected. TimeLeft counts down to when its gold may be
    /// credited at once; touch marks that the player has touched it.
    /// </summary>
    public class CollectableStack : MonoBehaviour
    {
        public IGlobalUI GlobalUI { get; set; }
        public int stackIndex;
        public bool touch;

        public float TimeLeft { get; set; }

        public void Reset()
        {
            touch = false;
            TimeLeft = 0f;
        }

        private void Update()
        {
            if (TimeLeft > 0f)
            {
                TimeLeft = Mathf.Max(0f, TimeLeft - Time.deltaTime);
            }
        }

        private void OnMouseDown()
        {
            touch = true;
        }
    }
}
