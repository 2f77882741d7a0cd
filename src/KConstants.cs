/*
 * Supplies fixed layer numbers and a device identifier, created once as a new GUID and kept in
 * PlayerPrefs.
 */
using System;
using UnityEngine;

/* Kibble Constants
 */
public class KConstants
{
    public static int EditorLayer { get => 9; }
    public static int SceneUILayer { get => 8; }
    public static int SceneBGLayer { get => 13; }
    public static int SceneDefaultLayer { get => 0; }

    public static string DeviceId { get
        {
            string retValue = PlayerPrefs.GetString("DeviceID");
            // GetString gives an empty string for a missing key, so the first read creates and
            // saves an id.
            if (retValue == null || retValue.Equals(String.Empty))
            {
                retValue = System.Guid.NewGuid().ToString();
                PlayerPrefs.SetString("DeviceID", retValue);
            }
            return retValue;
        } }
}
