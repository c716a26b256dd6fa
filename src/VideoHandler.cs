/*
 * Plays a video and then opens the main menu. Start hides the cursor and stores the clip's frame
 * count, and Update loads "MainMenu" once the player reports the last frame index.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;

public class VideoHandler : MonoBehaviour
{
    [SerializeField] private VideoPlayer _videoPlayer;

    private long _frameCount;
    private bool _finished = false;

    private void Start()
    {
        Cursor.visible = false;
        _frameCount = (long)_videoPlayer.frameCount;
    }

    private void Update()
    {
        if (_finished)
        {
            return;
        }

        // The last index is frameCount - 1: a 300-frame clip triggers at frame 299. _finished
        // ensures the scene is loaded only once.
        if (_videoPlayer.frame == _frameCount - 1 && !_finished)
        {
            _finished = true;
            SceneManager.LoadScene("MainMenu", LoadSceneMode.Single);
        }

    }
}
