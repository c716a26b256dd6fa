/*
 * Drifts an object along a sine path around its parent's origin. During the golem's Attack and
 * Disscaperar behaviours, it instead eases back toward that origin.
 */
using UnityEngine;

public class Hover : MonoBehaviour
{
    [SerializeField]
    private float horizontalFloatingFrequence = 1f;
    [SerializeField]
    private float horizontalFloatingAmplitude = 1f;
    
    [SerializeField]
    private float verticalFloatingFrequence = 1f;
    [SerializeField]
    private float verticalFloatingAmplitude = 1f;
    
    [SerializeField]
    private Golem _golem;
    
    // Update is called once per frame
    void Update()
    {
        Golem.GolemBehaviour behavior = _golem.GetCurrentBehaviour();
        if (behavior != Golem.GolemBehaviour.Attack && behavior != Golem.GolemBehaviour.Disscaperar)
        {
            // Sin(Time.time * PI / f) repeats every 2f seconds, so the default of 1 gives a
            // two-second cycle; the result is a target offset, not a step.
            float horPosChange = Mathf.Sin(Time.time * Mathf.PI / horizontalFloatingFrequence) * horizontalFloatingAmplitude;
            float verPosChange = Mathf.Sin(Time.time * Mathf.PI / verticalFloatingFrequence) * verticalFloatingAmplitude;
            Vector3 deltaPos = new Vector3(horPosChange, verPosChange, 0);
        
            float deltaTimeMultiplier = 1f * Time.deltaTime;

            // movement from current location to target location
            var movementVector = deltaPos - transform.localPosition;
            // Farther than 0.5 from the target, the object moves at 1 unit per second; closer in,
            // speed scales with distance, so 0.25 away gives 0.5 units per second.
            var magnitude = movementVector.magnitude;
            // if they are within certain range, slow down proportionally to the distance to create
            // a smooth stop effect
            if (magnitude > 0.5f)
            {
                transform.localPosition += movementVector.normalized * deltaTimeMultiplier;
            }
            else
            {
                var proximityMultiplier = magnitude / 0.5f;
                transform.localPosition += movementVector.normalized * deltaTimeMultiplier * proximityMultiplier;
            }
        }
        else
        {
            // Shrinks the offset by the deltaTime fraction each frame, for example 10% at 10 fps,
            // so it decays toward the origin.
            transform.localPosition *= (1 - 1f * Time.deltaTime);
        }
    }
}
