using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One ability row of a cat card; the card fills in its parts.
/// </summary>
public class CatCardAbility : MonoBehaviour
{
    public Text title;
    public Text abilityDesc;
    public Image icon;
    public Image bg;
}
