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

    public void OnTriggerEnter2D()
    {
        // Flips on every entry and back on exit, so each enter and exit pair leaves the sprite as
        // it was.
        if(_NPC.GetComponent<SpriteRenderer>()!=null)
        _NPC.GetComponent<SpriteRenderer>().flipX = !_NPC.GetComponent<SpriteRenderer>().flipX;
    }

    public void OnTriggerExit2D()
    {
        // After the flag is set no further exits flip the sprite.
        if (_marked)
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
