using System;
using System.Collections.Generic;
using Catastrophe;

/// <summary>
/// Per cat type (StaticData/CatTypes): the health multiplier for each star, by rarity.
/// </summary>
[Serializable]
public class CatTypeData
{
    public CatType catType;
    public Dictionary<CatRarity, List<double>> healthMultiplier = new Dictionary<CatRarity, List<double>>();
}
