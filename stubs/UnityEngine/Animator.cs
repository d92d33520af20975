// Stand-in for UnityEngine.Animator (headless engine): keeps its parameters and the state it is told; no controller runs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string mName;
		internal float mNormalizedTime, mLength;
		public bool IsName(string name) { return mName == name; }
		public float normalizedTime { get { return mNormalizedTime; } }
		public float length { get { return mLength; } }
	}

	public class Animator : Behaviour
	{
		/// <summary>The state it starts in (set in a prefab or scene); Play changes it. States last one second.</summary>
		[SerializeField] string m_DefaultState = "";
		[SerializeField] float m_Speed = 1f;
		[NonSerialized] string mState;
		[NonSerialized] float mStateStart = -1f;
		[NonSerialized] readonly HashSet<string> mTriggers = new HashSet<string>();
		[NonSerialized] readonly Dictionary<string, object> mParams = new Dictionary<string, object>();

		public float speed { get { return m_Speed; } set { m_Speed = value; } }

		public void SetTrigger(string name) { mTriggers.Add(name); }
		public void ResetTrigger(string name) { mTriggers.Remove(name); }
		/// <summary>Headless only (for tests): whether a trigger is set and not reset (no controller consumes it).</summary>
		public bool IsTriggerSet(string name) { return mTriggers.Contains(name); }
		public void SetBool(string name, bool value) { mParams[name] = value; }
		public bool GetBool(string name) { return mParams.TryGetValue(name, out object v) && (bool)v; }
		public void SetInteger(string name, int value) { mParams[name] = value; }
		public int GetInteger(string name) { return mParams.TryGetValue(name, out object v) ? (int)v : 0; }
		public void SetFloat(string name, float value) { mParams[name] = value; }
		public float GetFloat(string name) { return mParams.TryGetValue(name, out object v) ? (float)v : 0f; }

		public void Play(string stateName) { Play(stateName, -1, 0f); }
		public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
		public void Play(string stateName, int layer, float normalizedTime)
		{
			mState = stateName;
			mStateStart = Time.time - normalizedTime / Math.Max(m_Speed, 1e-5f);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (mStateStart < 0f) mStateStart = Time.time;
			return new AnimatorStateInfo { mName = mState ?? m_DefaultState, mLength = 1f, mNormalizedTime = (Time.time - mStateStart) * m_Speed };
		}
	}
}
