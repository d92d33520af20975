using System;
using System.Collections.Generic;
using Catastrophe;

/// <summary>
/// One kind of enemy (StaticData/Enemies). Its health, gold and damage are shares (weights) of the
/// wave's totals; attackDelay is the seconds between its attacks on cats (0: it never attacks).
/// </summary>
[Serializable]
public class EnemyData
{
    public string id;
    public string name;
    public EnemyType enemyType;
    public ActorID resourceID;
    public string fullSpriteID;
    public List<EnemyFaction> factions = new List<EnemyFaction>();

    public double healthWeight = 1;
    public double goldWeight = 1;
    public double damageWeight = 1;
    public double goldScale = 1;
    public float attackDelay;

    public int diamonds;
    public int eventCurrency;
    public string gachaLoot;
    public string globalMod;

    public float sizeScale = 1;
    public float scaleWeight = 1;
}
