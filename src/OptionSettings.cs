/*
 * Holds the player's video and audio options: vsync, fullscreen, resolution and three volume
 * levels. Any field left unset keeps its C# default.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired.UI.ControlMapper;
using Rewired;
using FMODUnity;

public class OptionSettings
{
    public bool IsVsyncOn;
    public bool IsFullScreen = false;
    public Resolution CurrentResolution;

    public float MasterVolume;
    public float MusicVolume;
    public float SfxVolume;

    public OptionSettings()
    {

    }
}
