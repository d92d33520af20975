using UnityEngine;

namespace Quavarel
{
    /// <summary>
    /// Where one sprite sits in a streamed atlas texture (read from the atlas's JSON list).
    /// </summary>
    public class KoSpriteMetaData
    {
        public string name;
        public Rect rect;
        public Vector2 pivot;
    }
}
