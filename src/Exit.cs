/*
 * Hands a scene transition to the scene's LevelLoader when an object tagged Player enters this
 * trigger, passing the configured entry index and scene name along with the player's offset from
 * the position marker.
 */
using UnityEngine;

public class Exit : MonoBehaviour
{
    [SerializeField] private int _entryIndex = -1;
    [SerializeField] private string _sceneName;
    [SerializeField] private Transform _posMarker;

    private LevelLoader _permanentLevelLoader;

    void Start()
    {
        // The loader is looked up only once. If there is none, the field stays null and later
        // triggers only log a message.
        LevelLoader loader = (LevelLoader)FindObjectOfType(typeof(LevelLoader));

        if (loader == null)
        {
            Debug.Log("Add LevelLoader to Scene!");
            return;
        }

        _permanentLevelLoader = loader;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.tag.Equals("Player"))
        {
            if (_permanentLevelLoader == null)
            {
                Debug.Log("Add LevelLoader to Scene!");
                return;
            }

            _permanentLevelLoader.ExitTriggered(_entryIndex, (Vector2)collision.transform.position - (Vector2)_posMarker.position, _sceneName);
        }
    }
}
