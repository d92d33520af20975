/*
 * Extension methods that copy eight layout values of a RectTransform into a
 * RectTransformPositionalData and write the same values back.
 */
using UnityEngine;

namespace Quavarel.Unity
{
	public static class TransformExtensions
	{
		public static RectTransformPositionalData GetPositionalData( this RectTransform rectTransform )
		{
			// Any field added to RectTransformPositionalData must also be copied here and written
			// back in SetPositionalData, or it will be lost on restore.
			return new RectTransformPositionalData
			{
				localRotation = rectTransform.localRotation,
				localPosition = rectTransform.localPosition,
				localScale = rectTransform.localScale,
				anchoredPosition = rectTransform.anchoredPosition,
				anchorMin = rectTransform.anchorMin,
				anchorMax = rectTransform.anchorMax,
				sizeDelta = rectTransform.sizeDelta,
				pivot = rectTransform.pivot
			};		
		}

		public static void SetPositionalData( this RectTransform rectTransform, RectTransformPositionalData positionalData )
		{
			rectTransform.localRotation = positionalData.localRotation;
			rectTransform.localPosition = positionalData.localPosition;
			rectTransform.localScale = positionalData.localScale;
			rectTransform.anchoredPosition = positionalData.anchoredPosition;
			rectTransform.anchorMin = positionalData.anchorMin;
			rectTransform.anchorMax = positionalData.anchorMax;
			rectTransform.sizeDelta = positionalData.sizeDelta;
			rectTransform.pivot = positionalData.pivot;
		}
	}
}
