/*
 * Describes one cat-provided boost as a serializable record that can be turned into a StatBonus or
 * copied.
 */
using System;
using Catastrophe;
using Quavarel;
using System.Collections.Generic;

[Serializable]
public class CatBonus : ICloneable
{
    public ActorID bonusOwner;

    public BoostData boostData = null;

    public int index;
    public int level;
    public float value;
    public double cost;
    public string boostID;
    public string target;
    public ActorTrait targetTrait;

    [ValidatableLocalizationID]
    public string titleID = null;

    [ValidatableLocalizationID]
    public string descID = null;

    public string spriteID = null;

    public StatBonus ToStatBonus()
    {
        // Takes id, effect and op from boostData, so boostData must be set first. The amount comes
        // from this bonus's own value, the target string is hashed into a one-element list, and
        // the source is always Cats.
        StatBonus bonus = new StatBonus();
        bonus.id        = boostData.id;
        bonus.effect    = boostData.effect;
        bonus.op        = boostData.op;
        bonus.value     = value;
        bonus.targetHashes = new List<uint> { HashedString.StringToUInt ( target ) };
        bonus.targetTrait = targetTrait;
        bonus.source    = ModifierSource.Cats;

        return bonus;
    }

    #region ICloneable Implementation

    public object Clone()
    {
        // MemberwiseClone is shallow, so boostData is cloned separately to let the copy's boost
        // change without touching the original's.
        CatBonus bonus = (CatBonus)this.MemberwiseClone();
        bonus.boostData = (BoostData)( boostData != null ? boostData.Clone() : null );
        return bonus;
    }

    #endregion
}
