namespace Catastrophe
{
    /// <summary>
    /// A cat's role. Each value equals its ActorTrait Type_ value (CatData.IsType casts across);
    /// the Type_ names are the same values under the names the ticker uses.
    /// </summary>
    public enum CatType
    {
        None = ActorTrait.None,
        Assault = ActorTrait.Type_Assault,
        Economy = ActorTrait.Type_Economy,
        Support = ActorTrait.Type_Support,

        Type_Assault = Assault,
        Type_Economist = Economy,
        Type_Support = Support,
    }
}
