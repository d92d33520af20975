// Stand-in for UnityEngine.Animator (headless engine): keeps the triggers it is given and the state it is set to; no controller runs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string mName;
		public bool IsName(string name) { return mName == name; }
	}

	public class Animator : Behaviour
	{
		/// <summary>The state it is in (set in a prefab or scene); with no controller it stays there.</summary>
		[SerializeField] string m_DefaultState = "";
		[NonSerialized] readonly HashSet<string> mTriggers = new HashSet<string>();

		public void SetTrigger(string name) { mTriggers.Add(name); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { mName = m_DefaultState }; }
	}
}
