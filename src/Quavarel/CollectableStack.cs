using UnityEngine;

namespace Quavarel
{
    /// <summary>
    /// A stack of coins waiting to be collected. TimeLeft counts down to when its gold may be
    /// credited at once; touch marks that the player has touched it. Either collects the stack.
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

        /// <summary>Touched, or once its time runs out (the stack has flown to the gold icon), the stack is collected.</summary>
        private void Update()
        {
            if (TimeLeft > 0f)
            {
                TimeLeft = Mathf.Max(0f, TimeLeft - Time.deltaTime);
                if (touch || TimeLeft == 0f)
                {
                    Catastrophe.CoinDropper2.CollectStackAt(stackIndex);
                }
            }
        }

        private void OnMouseDown()
        {
            touch = true;
        }
    }
}
