// Stand-in for UnityEngine.Video (VideoPlayer): no decoding; the frame number advances with unscaled time
// at frameRate and stops at the last one (frameCount − 1).
using System;

namespace UnityEngine.Video
{
    /// <summary>
    /// Plays on enable unless _playOnAwake is false. The host gives the clip's length through the
    /// serialized fields _frameCount (frames) and _frameRate (frames per second, 30 unless set).
    /// </summary>
    public class VideoPlayer : MonoBehaviour
    {
        [SerializeField] private ulong _frameCount;
        [SerializeField] private float _frameRate = 30f;
        [SerializeField] private bool _playOnAwake = true;

        private bool _isPlaying;
        private double _time;

        public ulong frameCount => _frameCount;

        /// <summary>The index of the frame shown (0 … frameCount − 1): grows with time while playing and stays at the last.</summary>
        public long frame => Math.Max(0, Math.Min((long)Math.Floor(_time * _frameRate + 1e-6), (long)_frameCount - 1));

        public void Play()
        {
            if (frame >= (long)_frameCount - 1)
            {
                _time = 0;
            }
            _isPlaying = true;
        }

        private void OnEnable()
        {
            if (_playOnAwake)
            {
                Play();
            }
        }

        private void Update()
        {
            if (!_isPlaying)
            {
                return;
            }
            _time += Time.unscaledDeltaTime;
            if (frame >= (long)_frameCount - 1)
            {
                _isPlaying = false;
            }
        }
    }
}
