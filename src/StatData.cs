/*
 * Plain mutable holder that implements IStatData with a settable ID and cooldown.
 */
using Quavarel.Managers;
using UnityEngine;

public class StatData : Quavarel.Managers.IStatData
{
	public string ID
	{
		get;
		set;
	}

	public float Cooldown
	{
		get;
		set;
	}
}
