namespace Catastrophe
{
    /// <summary>
    /// What a cat does on a frame: its attacks and the reactions its card shows.
    /// </summary>
    public enum ActionID
    {
        None = 0,
        NormalAttack,
        Crit,
        AutoCrit,
        SuperCrit,
        AutoSuperCrit,
        FirstStrike,
        ZeroDamageAttack,
        HoldReadyForCrit,
        MissTimedAttackInput,
        SmallDamageShake,
        LargeDamageShake,
        ReceiveHealth,
    }
}
