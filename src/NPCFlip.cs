using UnityEngine;

/// <summary>
/// Mirrors an NPC sprite while the player is inside this area so it faces the other way.
/// </summary>
public class NPCFlip : MonoBehaviour
{
    [SerializeField]
    private GameObject _NPC;
    [SerializeField]
    private bool _destroyOnExit = false;

    private bool _marked = false;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
       
    }

    public void OnTriggerEnter2D(Collider2D collision)
    {
        // Flips on every entry of the player and back on exit, so each enter and exit pair leaves
        // the sprite as it was.
        if(collision.CompareTag("Player") && _NPC.GetComponent<SpriteRenderer>()!=null)
        _NPC.GetComponent<SpriteRenderer>().flipX = !_NPC.GetComponent<SpriteRenderer>().flipX;
    }

    public void OnTriggerExit2D(Collider2D collision)
    {
        // Other colliders and, after the flag is set, any further exits do not flip the sprite.
        if (_marked || !collision.CompareTag("Player"))
        {
            return;
        }

        if (_NPC.GetComponent<SpriteRenderer>() != null)
            _NPC.GetComponent<SpriteRenderer>().flipX = !_NPC.GetComponent<SpriteRenderer>().flipX;
        // One-time use: the area turns off after the sprite is flipped back.
        if (_destroyOnExit){
            _marked = true;
            gameObject.SetActive(false);
        }
    }
}
