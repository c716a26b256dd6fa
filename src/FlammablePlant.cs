/*
 * Burns a plant once, stores that it burned, and hides it immediately on later scene loads.
 * TriggerAction records the burn in the Serializer, starts the fire particles and sound, and arms
 * a timestamp. Over _timeTillDestroyed seconds, Update then dims and fades every listed sprite.
 * When the burn progress reaches _deactivateColliderAt, it disables the colliders and notifies the
 * optional associated ITriggerable once. When the timestamp passes, it deactivates the parent, or
 * the plant itself if it has no parent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

public class FlammablePlant : MonoBehaviour, IFlammable
{
    [SerializeField]
    private string _objectId;
    [SerializeField]
    private string _optionalTriggerMessage = "drop";
    [SerializeField]
    private GameObject _optionalAssociatedGameobject;
    [SerializeField]
    private float _timeTillDestroyed = 1f; // how long until it's destroyed
    [SerializeField, Range(0, 1)]
    private float _deactivateColliderAt =0.6f; // when to deactivate collider on a ranging from 0 being right when triggered to 1 being just before destroyed
    [SerializeField]
    private List<ParticleSystem> _fireParticleSystems = new List<ParticleSystem>();
    [SerializeField]
    private List<SpriteRenderer> _spriteRendererOfPlants = new List<SpriteRenderer>();
    [SerializeField]
    private List<BoxCollider2D> _colliders = new List<BoxCollider2D>();
    
    //state
    private bool _isColliderActive = true;

    /// <summary>
    /// Set by Awake for plants that already burned and by TriggerAction, so a second TriggerAction
    /// does nothing.
    /// </summary>
    private bool _hasAlreadyBeenTriggered;

    /// <summary>
    /// True only while the burn animation in Update is running; cleared once the timestamp has
    /// passed.
    /// </summary>
    private bool _triggered;
    private float _destroyWhenTimeStamp;

    [SerializeField]
    [FMODUnity.EventRef]
    private string _flameBurn;

    void Awake()
    {
        Serializer.Instance.LoadEnvironmentObjectIfNotExists(_objectId);
        // A true stored state means the plant burned on an earlier visit, so its whole parent
        // hierarchy is hidden at load.
        if (Serializer.Instance.GetEnvironmentObjectState(_objectId))
        {
            _hasAlreadyBeenTriggered = true;
            if (gameObject.transform.parent != null)
                gameObject.transform.parent.gameObject.SetActive(false);
            else
                gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (_triggered)
        {
            if (Time.time > _destroyWhenTimeStamp)
            {
                _triggered = false;
                // Destroy object
                if (gameObject.transform.parent != null)
                    gameObject.transform.parent.gameObject.SetActive(false);
                else
                    gameObject.SetActive(false);
            }

            float brightness = 1f;
            float alpha = 1f;
            // at what point in time 0 to 1 the object is destroyed in relation to destroyWhenTimeStamp and timeTillDestroyed
            float currentStep = 1 - ((_destroyWhenTimeStamp - Time.time) / _timeTillDestroyed);
            // relative fade out from 0 to 1 as player witnesses plant burn
            float fadeOutProgress;
            // currentStep runs from 0 at ignition to 1 at the timestamp. Example: with
            // _timeTillDestroyed 2, one second after ignition it is 0.5, which gives
            // fadeOutProgress 0.833.
            if (currentStep < 0.6f)
            {
                // 0 to 1 during 0.6f
                fadeOutProgress = currentStep / 0.6f;
            }
            else
            {
                // 0 to1 during 0.4f
                fadeOutProgress = (currentStep - 0.6f) / 0.39999998f;
            }

            // Clearing _isColliderActive makes this block run on a single frame, so the associated
            // object receives exactly one Trigger call.
            if (_isColliderActive && currentStep >= _deactivateColliderAt)
            {
                // Trigger optional Interaction
                if (_optionalAssociatedGameobject != null)
                {
                    if (_optionalAssociatedGameobject.GetComponent<ITriggerable>() is ITriggerable triggerable)
                        triggerable.Trigger(_optionalTriggerMessage);
                }

                // Turn off collider
                foreach (var holder in _colliders)
                {
                    holder.enabled = false;
                }
                _isColliderActive = false;
            }

            // Example with _timeTillDestroyed 1: at currentStep 0.3, fadeOutProgress is 0.5 and
            // brightness is 0.525. From 0.6 on, brightness holds at 0.05 while alpha starts at 1.
            // Alpha is 0.5 at 0.7 and reaches 0 at 0.8, where Mathf.Max holds it.
            if (currentStep < 0.6f)
            {
                brightness = 1.0f - (fadeOutProgress * 0.95f); // dim appearance
            }
            else
            {
                brightness = 0.05f;
                // Alpha: 1 while fadeOutProgress is up to 0.5, then falling
                // linearly to 0 at 1.
                alpha = Mathf.Max(0, (1 - fadeOutProgress - 0.5f) * 2f);
            }

            var completeColor = new Color(brightness, brightness, brightness, alpha);

            foreach (var sprite in _spriteRendererOfPlants)
            {
                sprite.color = completeColor;
            }
        }
    }

    public void TriggerAction()
    {
        if (!_hasAlreadyBeenTriggered)
        {
            // The burn is written at ignition, not at removal, so leaving the scene mid-burn still
            // loads the plant as burned next time.
            Serializer.Instance.EnvironmentObjectChanged(_objectId, true);
            _hasAlreadyBeenTriggered = true;
            _destroyWhenTimeStamp = Time.time + _timeTillDestroyed;
            _triggered = true;
            foreach (var particleSystem in _fireParticleSystems)
            {
                particleSystem.Play();
                RuntimeManager.PlayOneShotAttached(_flameBurn, this.gameObject);
            }
        }
    }

    public bool HasAlreadyBeenTriggered()
    {
        return _hasAlreadyBeenTriggered;
    }

    /// <summary>
    /// Sets the flag directly, which decides whether a later TriggerAction call will ignite the
    /// plant.
    /// </summary>
    public void SetHasAlreadyBeenTriggeredState(bool value)
    {
        _hasAlreadyBeenTriggered = value;
    }
}
