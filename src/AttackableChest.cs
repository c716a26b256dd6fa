/*
 * Chest attackable via IAttackable; Trigger logs a message, then destroys the chest's whole
 * GameObject.
 */
using UnityEngine;

public class AttackableChest : MonoBehaviour, IAttackable
{
    private Animator _anim;

    private void Awake()
    {
        _anim = GetComponent<Animator>();
    }


    public void Trigger()
    {
        Debug.Log("sasstört");
        Destroy(gameObject);
    }
}
