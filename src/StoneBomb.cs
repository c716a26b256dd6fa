/*
 * Drops an object to _endPos when it gets the "drop" message. It speeds up each frame until it
 * reaches maxSpeed, then plays dust particles on landing. The dropped state is saved when the fall
 * starts, and Awake puts an already dropped object straight at _endPos with the flag set.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoneBomb : MonoBehaviour, ITriggerable
{
    [SerializeField] private string _objectId;
    [SerializeField] private Vector2 _endPos;
    [SerializeField] private float maxSpeed = 2f;
    [SerializeField] private float _acceleration = 0.1f;
    [SerializeField] private List<ParticleSystem> _dust;
    private bool _triggered;
    private Vector3 _moveVector;
    private bool _hasAlreadyBeenTriggered;
    private float _currentSpeed;

    private void Awake()
    {
        _currentSpeed = 0;
        _hasAlreadyBeenTriggered = false;
        Serializer.Instance.LoadEnvironmentObjectIfNotExists(_objectId);

        if (Serializer.Instance.GetEnvironmentObjectState(_objectId))
        {
            _hasAlreadyBeenTriggered = true;
            transform.localPosition = _endPos;
        }
    }

    private void Update()
    {
        if (!_triggered) return;

        // Only y is tested, so the fall ends once the object is at or below _endPos.y, even if x
        // has not reached the end.
        if(transform.localPosition.y > _endPos.y)
        {
            // Speed grows by _acceleration per frame, not per second, and is capped. With 0.1 and
            // a cap of 2, the cap is reached on the 20th moving frame, while the movement itself
            // is scaled by deltaTime.
            _currentSpeed += _acceleration;
            _currentSpeed = Mathf.Min(maxSpeed, _currentSpeed);
            transform.localPosition += _moveVector * Time.deltaTime * _currentSpeed;
        }
        else
        {
            _triggered = false;
            foreach (var item in _dust)
            {
                item.Play();
            }
        }
    }

    public bool HasAlreadyBeenTriggered()
    {
        return _hasAlreadyBeenTriggered;
    }

    public void SetHasAlreadyBeenTriggeredState(bool value)
    {
        _hasAlreadyBeenTriggered = value;
    }

    public void Trigger(string message = "")
    {
        // Any other message, including the default empty string, is ignored.
        if (message == "drop")
            Execute();
    }

    private void Execute()
    {
        // Repeat drops are ignored. The guard also covers a drop saved before load, because Awake
        // sets the flag.
        if (!_hasAlreadyBeenTriggered)
        {
            Serializer.Instance.EnvironmentObjectChanged(_objectId, true);
            _hasAlreadyBeenTriggered = true;
            _moveVector = new Vector3(_endPos.x - transform.localPosition.x, _endPos.y - transform.localPosition.y, 0).normalized;
            _triggered = true;
        }
    }
}
