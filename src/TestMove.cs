/*
 * Moves this object in world space with the arrow keys at 10 units per second, scaled by frame
 * time.
 */
using UnityEngine;

public class TestMove : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Each key is checked on its own, so opposite keys cancel out, and two perpendicular keys
        // move diagonally at about 14.1 units per second. At 60 frames per second, one frame moves
        // about 0.17 units per axis, and z never changes.
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            this.gameObject.transform.position = new Vector3(this.gameObject.transform.position.x - 10.0f * Time.deltaTime, this.gameObject.transform.position.y, this.gameObject.transform.position.z);
        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            this.gameObject.transform.position = new Vector3(this.gameObject.transform.position.x + 10.0f * Time.deltaTime, this.gameObject.transform.position.y, this.gameObject.transform.position.z);
        }
        if (Input.GetKey(KeyCode.UpArrow))
        {
            this.gameObject.transform.position = new Vector3(this.gameObject.transform.position.x, this.gameObject.transform.position.y + 10.0f * Time.deltaTime, this.gameObject.transform.position.z);
        }
        if (Input.GetKey(KeyCode.DownArrow))
        {
            this.gameObject.transform.position = new Vector3(this.gameObject.transform.position.x, this.gameObject.transform.position.y - 10.0f * Time.deltaTime, this.gameObject.transform.position.z);
        }
    }
}
