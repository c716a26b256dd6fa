/*
 * Serializable container for the display flags, one screen resolution and three volume levels.
 */
using UnityEngine;

[System.Serializable]
public class Settings
{
    public bool IsFullScreen { get; set; }
    public bool IsVsyncOn { get; set; }
    public Resolution CurrentResoulution { get; set; }
    public float MasterVolume { get; set; }
    public float MusicVolume { get; set; }
    public float SfxVolume { get; set; }
}
