/*
 * Plays dust and explosion particle effects on request and removes its object ten seconds after it
 * starts.
 */
using UnityEngine;

public class SpawnGolemHand : MonoBehaviour
{
    // Start is called before the first frame update 
    void Start()
    {
        // The delayed destroy is scheduled in Start, so any effects must be triggered within those
        // 10 seconds.
        Destroy(this.gameObject, 10f);
    }

    [SerializeField] private ParticleSystem _dustAtSpawn;

    [SerializeField] private ParticleSystem _explosion0;
    [SerializeField] private ParticleSystem _dust0;

    [SerializeField] private ParticleSystem _explosion1;
    [SerializeField] private ParticleSystem _dust1;

    [SerializeField] private ParticleSystem _explosion2;
    [SerializeField] private ParticleSystem _dust2;

    [SerializeField] private ParticleSystem _explosion3;
    [SerializeField] private ParticleSystem _dust3;

    public void PlayParticles(int index)
    {
        // Indices 0 to 3 each play their own explosion and dust pair together; any other index
        // plays nothing.
        switch (index)
        {
            case 0:
                _explosion0.Play();
                _dust0.Play();
                break;
            case 1:
                _explosion1.Play();
                _dust1.Play();
                break;
            case 2:
                _explosion2.Play();
                _dust2.Play();
                break;
            case 3:
                _explosion3.Play();
                _dust3.Play();
                break;
        }
    }

    public void PlayDustAtSpawn()
    {
        _dustAtSpawn.Play();
    }

    public void DeactivateSelf()
    {
        // Only hides the object; it is not destroyed here.
        this.gameObject.SetActive(false);
    }
}
