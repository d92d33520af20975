/*
 * Unity asset holding an audio entry's file, volume, cooldown and unload setting.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioData : ScriptableObject
{
    public string filename;
    public float volume;
    public bool shouldUnload = false;
    public float maxCooldown;
    public string music;
}
