// Stand-in for UnityEngine.Transform (headless engine): hierarchy and position/rotation/scale as plain data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Headless;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[SerializeField] Vector3 m_LocalPosition;
		[SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
		[SerializeField] Vector3 m_LocalScale = Vector3.one;
		[NonSerialized] internal Transform mParent;
		[NonSerialized] internal readonly List<Transform> mChildren = new List<Transform>();

		internal void CopyFrom(Transform other)
		{
			m_LocalPosition = other.m_LocalPosition; m_LocalRotation = other.m_LocalRotation; m_LocalScale = other.m_LocalScale;
		}
		public void Rotate(Vector3 eulers) { m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers); }
		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		#region Hierarchy
		public Transform parent { get { return mParent; } set { SetParent(value); } }
		public Transform root { get { Transform t = this; while (t.mParent != null) t = t.mParent; return t; } }
		public int childCount { get { return mChildren.Count; } }
		public Transform GetChild(int index) { return mChildren[index]; }
		/// <summary>
		/// Walks a copy of the child list, so reparenting or destroying children inside a foreach
		/// still visits each original child once, unlike Unity, whose enumerator reads the live
		/// children by index and can skip some.
		/// </summary>
		public IEnumerator GetEnumerator() { return mChildren.ToList().GetEnumerator(); }
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.mParent) if (t == p) return true; return false; }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p is object && p.mDestroyed) p = null;
			if (p == mParent) return;
			if (p != null && p.IsChildOf(this)) { Debug.LogError("SetParent: cannot parent '" + name + "' under its own child"); return; }
			Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
			bool dontDestroy = root.gameObject.mDontDestroy;
			Siblings().Remove(this);
			mParent = p;
			if (p == null) { gameObject.mDontDestroy = dontDestroy; if (gameObject.mLive) Loop.AddRoot(gameObject); }
			else p.mChildren.Add(this);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (gameObject.mLive) Loop.RefreshActive(gameObject);
		}
		List<Transform> Siblings() { return mParent != null ? mParent.mChildren : Loop.RootList(gameObject); }
		public int GetSiblingIndex() { return Siblings().IndexOf(this); }
		public void SetSiblingIndex(int index)
		{
			List<Transform> s = Siblings();
			s.Remove(this);
			s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
		}
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		/// <summary>Finds a descendant by relative path ("A/B"), inactive ones included.</summary>
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				if (part.Length == 0) continue;
				t = t.mChildren.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}
		#endregion

		#region Space
		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Vector3 position
		{
			get { return mParent == null ? m_LocalPosition : mParent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return mParent == null ? m_LocalRotation : mParent.rotation * m_LocalRotation; }
			set { m_LocalRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
		}
		public Vector3 lossyScale { get { return mParent == null ? m_LocalScale : Vector3.Scale(mParent.lossyScale, m_LocalScale); } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
			return mParent == null ? local : mParent.TransformPoint(local);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = (mParent == null ? p : mParent.InverseTransformPoint(p)) - m_LocalPosition;
			local = Quaternion.Inverse(m_LocalRotation) * local;
			return new Vector3(Div(local.x, m_LocalScale.x), Div(local.y, m_LocalScale.y), Div(local.z, m_LocalScale.z));
		}
		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
		#endregion
	}
}
