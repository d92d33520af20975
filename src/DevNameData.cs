/*
 * Serializable record pairing a display name with an ad ID and a unique device ID.
 */
using UnityEngine;

[System.Serializable]
public class DevNameData
{
    public string niceName;
    public string adID;
    public string uniqueDeviceID;
}
