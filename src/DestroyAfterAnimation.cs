/*
 * Destroys its GameObject on the first frame that layer 0 of the Animator is in the named state
 * and has played it through once, with normalizedTime reaching 1.
 */
using UnityEngine;

public class DestroyAfterAnimation : MonoBehaviour
{
    public Animator Anim;

    public string AnimationName;

    // Update is called once per frame
    void Update()
    {
        if (Anim.GetCurrentAnimatorStateInfo(0).IsName(AnimationName))
        {
            if (Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
            {
                Destroy(gameObject);
            }
        }
    }
}
