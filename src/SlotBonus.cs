/*
 * ToStatBonus copies boostData's id, effect and op, together with this object's value and target
 * trait, into one StatBonus that is reused. The target string is hashed into a one-element list.
 * Each call returns the same bonus and list objects, so the result of a later call changes earlier
 * ones.
 */
using System.Collections.Generic;
using Catastrophe;
using Quavarel.Newtonsoft.Json;
using UnityEngine;
using Quavarel;

[System.Serializable]
public class SlotBonus
{
	private StatBonus bonus = new StatBonus();

    private uint targetHashValue;
	private List<uint> targetHashes = new List<uint>();

	public CatSlotID slotOwner;

	public BoostData boostData;

	public int level;

	public float value;
	public string boostID;

	public string target;
	public ActorTrait targetTrait;

	public string titleID;
	public string descID;
	public string spriteID;

	public StatBonus ToStatBonus()
	{
		this.bonus.id = boostData.id;
		this.bonus.effect = boostData.effect;
		this.bonus.op = boostData.op;
		this.bonus.value = value;

		this.targetHashValue = HashedString.StringToUInt(target);
		this.targetHashes.Clear();
		this.targetHashes.Add(targetHashValue);
		this.bonus.targetHashes = targetHashes;
		this.bonus.targetTrait = this.targetTrait;

		this.bonus.source = ModifierSource.Slots;
		
		return this.bonus;
	}
}
