/*
 * Holds one RectTransform's rotation, position, scale, anchors, size and pivot; all fields are
 * Unity value types, so later layout changes leave a snapshot unchanged.
 */
using UnityEngine;

namespace Quavarel
{
    /// <summary>
    /// Snapshot of a RectTransform's layout values (TransformExtensions.GetPositionalData).
    /// </summary>
    public class RectTransformPositionalData
    {
        public Quaternion localRotation;
        public Vector3 localPosition;
        public Vector3 localScale;
        public Vector2 anchoredPosition;
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 sizeDelta;
        public Vector2 pivot;
    }
}
