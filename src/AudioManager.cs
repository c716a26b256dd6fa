/*
 * Keeps one long-lived set of FMOD music instances and three mixer buses, and switches which music
 * plays according to a MusicTag. Awake removes duplicate managers and keeps the first one across
 * scene loads. OnEnable creates one event instance per serialized path, and OnDisable stops and
 * releases them. Update pushes the three volume fields to the buses every frame. SetMusicTag is
 * the tracked path: it stops whatever the current tag started and then starts the new one, while
 * StartMusic and StopMusic play or stop music without touching the tracked tag.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using System;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Event paths are picked in the inspector through the FMOD event picker. Each path becomes one
    /// event instance in OnEnable, so a path changed while the manager is enabled takes effect only
    /// at the next enable.
    /// </summary>
    [SerializeField, EventRef] private String _desertMusicPath;
    [SerializeField, EventRef] private String _menuMusicPath;
    [SerializeField, EventRef] private String _jungleMusicPath;
    [SerializeField, EventRef] private String _fireMusicPath;
    [SerializeField, EventRef] private String _windMusicPath;
    [SerializeField, EventRef] private String _torchMusicPath;
    [SerializeField, EventRef] private String _bossMusicPath;
    [SerializeField, EventRef] private String _forestMusicPath;
    [SerializeField, EventRef] private String _ruinsMusicPath;

    /// <summary>
    /// The Range attribute limits only the inspector slider. Update reads these values, so a change
    /// reaches the buses on the next frame.
    /// </summary>
    [SerializeField, Range(0, 1.0f)] private float _masterVolume = 0.9f;
    [SerializeField, Range(0, 1.0f)] private float _musicVolume = 0.9f;
    [SerializeField, Range(0, 1.0f)] private float _sfxVolume = 0.9f;

    /// <summary>
    /// The setters store the value exactly as given, with no clamping, so code can push a volume
    /// outside the 0 to 1 slider range to the bus.
    /// </summary>
    public float MasterVolume {
        get
        {
            return _masterVolume;
        }
        set
        {
            _masterVolume = value;
        }
    }
    public float MusicVolume
    {
        get
        {
            return _musicVolume;
        }
        set
        {
            _musicVolume = value;
        }
    }
    public float SfxVolume
    {
        get
        {
            return _sfxVolume;
        }
        set
        {
            _sfxVolume = value;
        }
    }
    /// <summary>
    /// Reports the tag last set through SetMusicTag, or None after StopCurrentMusic; StartMusic and
    /// StopMusic leave it unchanged.
    /// </summary>
    public MusicTag CurrentMusicTag
    {
        get
        {
            return _currentMusicTag;
        }
    }

    /// <summary>
    /// There is one instance per track, created in OnEnable and released in OnDisable, and each
    /// play reuses it rather than creating a new one.
    /// </summary>
    private EventInstance _desertMusic;
    private EventInstance _jungleMusic;
    private EventInstance _menuMusic;
    private EventInstance _fireMusic;
    private EventInstance _windMusic;
    private EventInstance _torchMusic;
    private EventInstance _bossMusic;
    private EventInstance _forestMusic;
    private EventInstance _ruinsMusic;
    /// <summary>
    /// The buses are looked up by their FMOD mixer paths. Music and Sfx sit under Master, so their
    /// volume combines with the master volume.
    /// </summary>
    private FMOD.Studio.Bus _masterBus;
    private FMOD.Studio.Bus _musicBus;
    private FMOD.Studio.Bus _sfxBus;
    private MusicTag _currentMusicTag;

    private void Awake()
    {
        _masterBus = FMODUnity.RuntimeManager.GetBus("bus:/Master");
        _musicBus = FMODUnity.RuntimeManager.GetBus("bus:/Master/Music");
        _sfxBus = FMODUnity.RuntimeManager.GetBus("bus:/Master/Sfx");

        // This search counts this object too, so a count above one means another manager already
        // persists and this copy destroys itself. Destroy waits for the frame's end, so the copy
        // drops its tag at once and later lookups find only the persistent manager.
        GameObject[] audioManager = GameObject.FindGameObjectsWithTag("AudioManager");
        if (audioManager.Length > 1)
        {
            this.gameObject.tag = "Untagged";
            Destroy(this.gameObject);
        }
        else if (audioManager.Length == 1)
        {
            // Only the single tagged manager survives scene loads. If the object carries no tag
            // the count is zero, so it neither persists nor destroys itself.
            DontDestroyOnLoad(this.gameObject);
        }
    }

    /// <summary>
    /// Reapplying all three volumes every frame makes these fields the only source of bus volume;
    /// any volume set on the buses elsewhere is overwritten on the next frame.
    /// </summary>
    private void Update()
    {
        _masterBus.setVolume(_masterVolume);
        _musicBus.setVolume(_musicVolume);
        _sfxBus.setVolume(_sfxVolume);
    }

    /// <summary>
    /// Stops the tracked music with fade-out, then releases all nine instances. FMOD frees a
    /// released instance once it has stopped, so the fade still completes. A destroyed duplicate is
    /// disabled too, so it releases the instances it created in its own OnEnable.
    /// </summary>
    private void OnDisable()
    {
        StopCurrentMusic();
        _desertMusic.release();
        _jungleMusic.release();
        _menuMusic.release();
        _fireMusic.release();
        _windMusic.release();
        _torchMusic.release();
        _bossMusic.release();
        _forestMusic.release();
        _ruinsMusic.release();
    }

    /// <summary>
    /// Creates a fresh, stopped instance for every path on each enable. OnDisable leaves the tag at
    /// None, so after a re-enable the next SetMusicTag starts its track even if it matches what
    /// played before.
    /// </summary>
    private void OnEnable()
    {
        _desertMusic = RuntimeManager.CreateInstance(_desertMusicPath);
        _jungleMusic = RuntimeManager.CreateInstance(_jungleMusicPath);
        _menuMusic = RuntimeManager.CreateInstance(_menuMusicPath);
        _fireMusic = RuntimeManager.CreateInstance(_fireMusicPath);
        _windMusic = RuntimeManager.CreateInstance(_windMusicPath);
        _torchMusic = RuntimeManager.CreateInstance(_torchMusicPath);
        _bossMusic = RuntimeManager.CreateInstance(_bossMusicPath);
        _forestMusic = RuntimeManager.CreateInstance(_forestMusicPath);
        _ruinsMusic = RuntimeManager.CreateInstance(_ruinsMusicPath);
    }

    public void StopCurrentMusic()
    {
        switch (_currentMusicTag)
        {
            // With no tracked tag, all nine instances are stopped, which also catches music begun
            // through StartMusic. Calling this method twice in a row therefore stops everything on
            // the second call.
            case MusicTag.None:
                _desertMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _jungleMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _menuMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _windMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _fireMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _torchMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _bossMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _forestMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _ruinsMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Dessert:
                _desertMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Jungle:
                _jungleMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Menu:
                _menuMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            // Atmo is the only tag that owns two instances, wind and fire together, so both are
            // stopped.
            case MusicTag.Atmo:
                _windMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _fireMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Wind:
                _windMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Fire:
                _fireMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Torch:
                _torchMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Boss:
                _bossMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Forest:
                _forestMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Ruins:
                _ruinsMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
        }

        // Resetting the tag here means that after any stop, SetMusicTag's equality check compares
        // against None.
        _currentMusicTag = MusicTag.None;
    }

    /// <summary>
    /// Example: switching from Jungle to Boss fades out the jungle instance, sets the tag to Boss
    /// and starts the boss instance. Passing None stops the current music and starts nothing,
    /// because the switch below has no None case.
    /// </summary>
    public void SetMusicTag(MusicTag musicTag)
    {
        // Requesting the current tag again is a no-op, so music that is already playing keeps
        // running without a restart.
        if (_currentMusicTag == musicTag)
        {
            return;
        }

        // The stop must come before the assignment, because StopCurrentMusic reads the old tag to
        // know which instances to stop and then resets it to None.
        StopCurrentMusic();
        _currentMusicTag = musicTag;

        switch (musicTag)
        {
            case MusicTag.Dessert:
                _desertMusic.start();
                break;
            case MusicTag.Jungle:
                _jungleMusic.start();
                break;
            case MusicTag.Menu:
                _menuMusic.start();
                break;
            case MusicTag.Atmo:
                _windMusic.start();
                _fireMusic.start();
                break;
            case MusicTag.Wind:
                _windMusic.start();
                break;
            case MusicTag.Fire:
                _fireMusic.start();
                break;
            case MusicTag.Torch:
                _torchMusic.start();
                break;
            case MusicTag.Boss:
                _bossMusic.start();
                break;
            case MusicTag.Forest:
                _forestMusic.start();
                break;
            case MusicTag.Ruins:
                _ruinsMusic.start();
                break;
        }
    }

    /// <summary>
    /// Plays a track outside the tag bookkeeping, so tracks can be layered when stopCurrentSong is
    /// false. CurrentMusicTag is not updated. For example, after SetMusicTag(Jungle) followed by
    /// StartMusic(Boss, true), the tag still reads Jungle, so a later SetMusicTag(Jungle) returns
    /// at its equality check.
    /// </summary>
    public void StartMusic(MusicTag musicTag, bool stopCurrentSong)
    {
        // Stops all nine instances regardless of the tracked tag.
        if (stopCurrentSong)
        {
            _desertMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _jungleMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _menuMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _windMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _fireMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _torchMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _bossMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _forestMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _ruinsMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        switch (musicTag)
        {
            case MusicTag.Dessert:
                _desertMusic.start();
                break;
            case MusicTag.Jungle:
                _jungleMusic.start();
                break;
            case MusicTag.Menu:
                _menuMusic.start();
                break;
            case MusicTag.Atmo:
                _windMusic.start();
                _fireMusic.start();
                break;
            case MusicTag.Wind:
                _windMusic.start();
                break;
            case MusicTag.Fire:
                _fireMusic.start();
                break;
            case MusicTag.Torch:
                _torchMusic.start();
                break;
            case MusicTag.Boss:
                _bossMusic.start();
                break;
            case MusicTag.Forest:
                _forestMusic.start();
                break;
            case MusicTag.Ruins:
                _ruinsMusic.start();
                break;
        }

    }

    /// <summary>
    /// Stops the instances belonging to one tag with fade-out and leaves the tracked tag unchanged.
    /// None matches no case and stops nothing, unlike in StopCurrentMusic.
    /// </summary>
    public void StopMusic(MusicTag musicTag)
    {
        switch (musicTag)
        {
            case MusicTag.Dessert:
                _desertMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Jungle:
                _jungleMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Menu:
                _menuMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Atmo:
                _windMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _fireMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Wind:
                _windMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Fire:
                _fireMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Torch:
                _torchMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Boss:
                _bossMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Forest:
                _forestMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
            case MusicTag.Ruins:
                _ruinsMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
        }
    }
}
