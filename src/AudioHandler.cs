using FMODUnity;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AudioHandler : MonoBehaviour
{
    [SerializeField] private MusicTag _musicTag;

    private AudioManager _audioManager;

    /// <summary>
    /// The music tag is applied on Start, which runs after every Awake, so a duplicate
    /// AudioManager has already dropped its tag and the lookup finds the persistent one.
    /// </summary>
    void Start()
    {
        _audioManager = GameObject.FindGameObjectWithTag("AudioManager")?.GetComponent<AudioManager>();
        if (_audioManager == null)
        {
            // A scene without a tagged AudioManager fails here at once instead of playing no
            // music.
            throw new Exception("No AudioManager found!");
        }
        _audioManager.SetMusicTag(_musicTag);
    }
}
