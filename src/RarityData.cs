using System;
using System.Collections.Generic;
using Catastrophe;
using UnityEngine;

/// <summary>
/// Per rarity (StaticData/Rarity): its colours and, for each star count (index 0 is one star),
/// the level cap and the damage, enhance and retire multipliers.
/// </summary>
[Serializable]
public class RarityData
{
    public CatRarity rarity;
    public Color32 rarityColor;
    public Color32 backgroundColor;
    public Color32 gradientColor;
    public List<int> maxLevelForStar = new List<int>();
    public List<double> damageMultiplierForStar = new List<double>();
    public List<double> enhanceMultiplierForStar = new List<double>();
    public List<double> disenchantMultiplierForStar = new List<double>();
}
