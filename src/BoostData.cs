/*
 * Serializable boost definition: an operator name, an effect, display text and sprite, and
 * optional min and max limits.
 */
using System;
using Quavarel.Newtonsoft.Json;

[Serializable]
public class BoostData : ICloneable 
{
    [UnityEngine.SerializeField]
    protected string _op;
    public string op
    {
        get { return _op; }
        set { _op = value; }
    }
    public string id;
    public string effect;
    public bool showBuffFX = false;
    public string name;
    public string title;
    public string desc;
    public string sprite;
    public bool hasMax = false;
    public double max = 0;
    public bool hasMin = false;
    public double min = 0;
    

    /// <summary>
    /// MemberwiseClone makes a shallow copy, and every field here is a string, bool or double.
    /// </summary>
    public object Clone()
    {
        return this.MemberwiseClone();
    }
}
