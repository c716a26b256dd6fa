/*
 * Scrolls a background sprite at a fraction of the camera's x movement. When the camera gets too
 * far ahead or behind, it moves its start x by almost three sprite widths so the background keeps
 * repeating. With ScaleHeight it follows the camera's y, otherwise it keeps its starting y.
 */
using UnityEngine;

public class Prallax : MonoBehaviour
{
    private float _length;
    private float _startposX;
    private float _originalY;
    private GameObject _camera;

    public float _parallaxEffectSpeed;

    public bool ScaleHeight = false;
    public float _teleportOffset = 4f;

    private void Awake()
    {
        _camera = Camera.main.gameObject;
    }

    // Start is called before the first frame update
    void Start()
    {
        if (_camera == null)
        {
            _camera = Camera.main.gameObject;
        }

        _startposX = transform.position.x;
        _originalY = transform.position.y;


        _length = GetComponent<SpriteRenderer>().bounds.size.x;
        // The configured speed is lowered by 0.4 once here. An inspector value of 0.9 becomes 0.5,
        // so the sprite moves half as far as the camera.
        _parallaxEffectSpeed -= 0.4f;
    }

    // Update is called once per frame
    void Update()
    {
        var tempX = (_camera.transform.position.x) * (1 - _parallaxEffectSpeed);
        var distX = (_camera.transform.position.x) * _parallaxEffectSpeed;

        if (ScaleHeight)
        {
            transform.position = new Vector3(_startposX + distX, _camera.transform.position.y, transform.position.z);
        }
        else
        {
            transform.position = new Vector3(_startposX + distX, _originalY, transform.position.z);
        }

        // tempX is the part of the camera's x that the sprite does not follow. Example: a length
        // of 10 and an offset of 4 shift the start once tempX passes start + 16, and the start
        // moves by 29.9.
        if (tempX > _startposX + _length * 2 - _teleportOffset)
        {
            _startposX += _length * 3 - 0.1f;
        }
        else if (tempX < _startposX - _length * 2 + _teleportOffset)
        {
            _startposX -= _length * 3 - 0.1f;
        }
    }
}
