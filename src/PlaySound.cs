/*
 * Starts a music track while the player is inside a square zone around this object and stops it
 * when the player leaves. x and y distances are each compared with _distance, so the zone is a box
 * and not a circle. _started keeps StartMusic and StopMusic to one call per crossing, and
 * destroying the object stops the track.
 */
using UnityEngine;
public class PlaySound : MonoBehaviour
{
    [SerializeField] private bool _stopCurrentSong;
    [SerializeField] private MusicTag _musicTag;
    [SerializeField] private float _distance = 5f;

    private GameObject _player;
    private bool _started;
    private AudioManager _audioManager;

    // Start is called before the first frame update
    void Start()
    {
        _player = GameObject.FindGameObjectWithTag("Player");
        _audioManager = GameObject.FindGameObjectWithTag("AudioManager")?.GetComponent<AudioManager>();
        if (_audioManager == null)
        {
            Debug.LogError("No AudioManager found!");
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (_audioManager == null || _player == null)
        {
            return;
        }  

        // Example: with _distance 5, a player at offset (4, 4) is inside, even though the
        // straight-line distance is about 5.7.
        if (Mathf.Abs(_player.transform.position.x - transform.position.x) < _distance &&
            !_started &&
            Mathf.Abs(_player.transform.position.y - transform.position.y) < _distance)
        {
            _audioManager.StartMusic(_musicTag, _stopCurrentSong);
            _started = true;
        }
        else if (Mathf.Abs(_player.transform.position.x - transform.position.x) > _distance ||
                 Mathf.Abs(_player.transform.position.y - transform.position.y) > _distance)
        {
            // An offset of exactly _distance on an axis fails both tests, so nothing changes until
            // the player moves past it.
            if (_started)
            {
                _audioManager.StopMusic(_musicTag);
                _started = false;
            }
        }
    }

    private void OnDestroy()
    {
        _audioManager?.StopMusic(_musicTag);
        _started = false;
    }
}
