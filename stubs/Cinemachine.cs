// Stand-in for Cinemachine (virtual camera, noise, confiner, brain): the virtual camera moves to its Follow target
// each LateUpdate, kept inside the confiner's collider bounds, and takes Camera.main along. No blending, no damping.
using UnityEngine;

namespace Cinemachine
{
    /// <summary>
    /// Each LateUpdate the camera goes to Follow's x and y (its own z stays). With an enabled
    /// CinemachineConfiner on the same object, the view (Camera.main's orthographicSize and the
    /// Screen's aspect) is kept inside the bounding shape's bounds; a view larger than the bounds
    /// is centred on them. Camera.main is then moved to the same x and y.
    /// </summary>
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform m_Follow;

        public Transform Follow
        {
            get => m_Follow;
            set => m_Follow = value;
        }

        /// <summary>Pipeline components (noise ...) live on this object or its children.</summary>
        public T GetCinemachineComponent<T>() where T : Component
        {
            return GetComponentInChildren<T>(true);
        }

        private void LateUpdate()
        {
            if (m_Follow == null)
            {
                return;
            }
            Vector3 position = transform.position;
            float x = m_Follow.position.x;
            float y = m_Follow.position.y;

            Camera main = Camera.main;
            CinemachineConfiner confiner = GetComponent<CinemachineConfiner>();
            if (confiner != null && confiner.enabled && confiner.m_BoundingShape2D != null)
            {
                Bounds bounds = confiner.m_BoundingShape2D.bounds;
                float halfHeight = main != null ? main.orthographicSize : 0f;
                float halfWidth = halfHeight * Screen.width / Screen.height;
                x = Confine(x, bounds.min.x + halfWidth, bounds.max.x - halfWidth);
                y = Confine(y, bounds.min.y + halfHeight, bounds.max.y - halfHeight);
            }

            transform.position = new Vector3(x, y, position.z);
            if (main != null)
            {
                main.transform.position = new Vector3(x, y, main.transform.position.z);
            }
        }

        private static float Confine(float value, float min, float max)
        {
            if (min > max)
            {
                return (min + max) * 0.5f;
            }
            return Mathf.Clamp(value, min, max);
        }
    }

    /// <summary>Camera shake gains; values only, the stand-in does not shake the view.</summary>
    public class CinemachineBasicMultiChannelPerlin : MonoBehaviour
    {
        public float m_AmplitudeGain;
        public float m_FrequencyGain;
    }

    public class CinemachineConfiner : MonoBehaviour
    {
        public Collider2D m_BoundingShape2D;
    }

    /// <summary>Sits on the main camera; the virtual camera moves Camera.main itself.</summary>
    public class CinemachineBrain : MonoBehaviour
    {
    }
}
