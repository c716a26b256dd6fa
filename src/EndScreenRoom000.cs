/*
 * Ends a room by scrolling the camera target upward and then loading the scene named by _roomId
 * behind a fade. The first trigger entry latches _moveUp and fixes X. Update then raises
 * _cameraPoint at 5 units per second. Above 30% of _cameraTriggerHeight it clears the confiner's
 * bounding shape. Above the full height it starts a timed fade-back blend. With the default of 18,
 * the confiner clears above 5.4 and the fade starts above 18.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EndScreenRoom000 : MonoBehaviour
{
    [SerializeField]
    private GameObject _cineMachine;
    [SerializeField]
    private GameObject _cameraPoint;
    [SerializeField]
    private float _cameraTriggerHeight = 18;
    [SerializeField]
    private string _roomId;

    [SerializeField]
    private ScreenBlending _blendScreen;
    public ScreenBlending BlendScreen { get => _blendScreen; set => _blendScreen = value; }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    private bool _moveUp = false;

    private float _savedXPos;
    
    // Update is called once per frame
    void Update()
    {
        if (_moveUp)
        {
            _cameraPoint.transform.position = new Vector3(_savedXPos, _cameraPoint.transform.position.y + 5 * Time.deltaTime, _cameraPoint.transform.position.z);

            if (_cameraPoint.transform.position.y > _cameraTriggerHeight*0.3)
            {
                _cineMachine.GetComponent<CinemachineConfiner>().m_BoundingShape2D = null;
            }
            
            if (_cameraPoint.transform.position.y > _cameraTriggerHeight )
            {
                _moveUp = false;
                
                _blendScreen.SetFadingPolicy(ScreenBlending.FadingPolicy.TimedFadeBack);
                _blendScreen.StartBlending(OnBlackScreen,OnHalfVisible, OnFullVisible);
            }
        }
    }

    public void OnTriggerEnter2D()
    {
        // Later entries are ignored, so the saved X and the running climb are not reset.
        if (_moveUp) return;
        _moveUp = true;
        _savedXPos = _cameraPoint.transform.position.x;
    }



    private void OnBlackScreen()
    {
        ResetManager.Instance.DeleteDontDestroyObjects();
        SceneManager.LoadScene(_roomId);
        // Subscribing after LoadScene still catches this load because Unity completes it on a
        // later frame; the handler unsubscribes itself after its one call.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }
    
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        _ = GameManager.Instance;
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnHalfVisible()
    {

    }
    
    private void OnFullVisible()
    {

    }
}
