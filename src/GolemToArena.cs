/*
 * Turns a boss fight into its arena phase once the old golem's HP drops to a threshold. Update
 * fires the transition once: it plays "Powerup", removes the old golem, kills every GolemFist,
 * clears the platforms and plays particles. After SetStonesActive is called, Update places the
 * stones from _stoneContainer one by one below this object. Once the animation has finished, it
 * disables this object and destroys _me. The remaining public methods only play effects, enable
 * the new golem or drop a heart.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GolemToArena : MonoBehaviour
{

    [SerializeField] private EntityController _oldGolemController = null;
    [SerializeField] private EntityController _newGolemController = null;
    [SerializeField] private int _hpThreshold = 10;
    [SerializeField] private Animator _anim = null;
    [SerializeField] private GameObject _platforms = null;
    [SerializeField] private GameObject _me = null;
    [SerializeField] private List<ParticleSystem> _platformParticleSystems = new List<ParticleSystem>();
    [SerializeField] private List<ParticleSystem> _breakOutParticles = new List<ParticleSystem>();
    [SerializeField] private List<ParticleSystem> _transitionToRealGolemParticles = new List<ParticleSystem>();
    [SerializeField] private ShakeCam _shakeCamHandle = null;
    [SerializeField] private GameObject _stoneContainer = null;
    [SerializeField] private float _allStonesActiveTime = 3;

    /// <summary>
    /// Direct children of _stoneContainer, revealed in list order.
    /// </summary>
    private List<GameObject> _stones = new List<GameObject>();

    private bool _alreadyTriggered = false;
    private float _awakeStartedTimeStamp = 0;

    private bool _spawningStonesActive = false;
    private float _timeSinceStonesActive = 0;
    private int _currentStoneIndex = 0;
    private float _intervallBetweenStones = 0;

    private void Awake()
    {
        _stones = _stoneContainer.GetChilds().ToList();
        // Spreads the reveal over _allStonesActiveTime; for example, 3 s over 6 stones gives one
        // stone every 0.5 s.
        _intervallBetweenStones = _allStonesActiveTime / _stones.Count;
    }
    private void Update()
    {
        // _alreadyTriggered makes this block run only once, and is tested first because the old
        // golem it destroys must not be read again.
        if (!_alreadyTriggered && _oldGolemController.GetCurrentHp() <= _hpThreshold)
        {
            _anim.Play("Powerup");
            _alreadyTriggered = true;
            _oldGolemController.gameObject.SetActive(false);
            Destroy(_oldGolemController.gameObject);

            GolemFist[] golemFists = FindObjectsOfType<GolemFist>();
            foreach (GolemFist g in golemFists)
            {
                // The damage is far above any plausible HP, so each fist is removed through its
                // normal damage handling.
                g.GetComponent<EntityController>().ReceiveDamage(10000);
            }

            // The platforms are destroyed after 3 seconds, while their particles play now.
            Destroy(_platforms, 3);
            foreach (ParticleSystem part in _platformParticleSystems)
            {
                part.Play();
            }
        }

        if (_alreadyTriggered && _spawningStonesActive)
        {
            _timeSinceStonesActive += Time.deltaTime;
            // Adding 1 makes the first stone appear on the first frame; at most one stone appears
            // per frame, even when several are due.
            int oldStonesIndex = (int) (_timeSinceStonesActive / _intervallBetweenStones) + 1;
            if (_currentStoneIndex < oldStonesIndex && _currentStoneIndex < _stones.Count )
            {
                GameObject stone = _stones[_currentStoneIndex];
                // Stones sit 8 units below and fan out 15 units wide; with 6 stones the x offsets
                // are 2.5·i − 7.5, giving −7.5, −5, −2.5, 0, 2.5 and 5.
                stone.transform.position = transform.position + Vector3.down * 8f + Vector3.right * ((15f/_stones.Count) * _currentStoneIndex -7.5f);
                stone.SetActive(true);
                _currentStoneIndex++;
            }

        }
        // Checks animation layer 0, so the object stays alive until its current state has played
        // through once after the stones were enabled.
        if (_anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1 && _spawningStonesActive)
        {
            gameObject.SetActive(false);
            Destroy(_me);
        }
    }

    public void SetStonesActive()
    {
        _spawningStonesActive = true;
    }

    public void SetNewGolemActive()
    {
        _newGolemController.gameObject.SetActive(true);
    }

    public void PlayTransitionParticles()
    {
        foreach (ParticleSystem part in _transitionToRealGolemParticles)
        {
            part.Play();
        }
    }

    public void PlayBreakOutParticles()
    {
        foreach (ParticleSystem part in _breakOutParticles)
        {
            part.Play();
        }
    }

    public void ShakeCam()
    {
        _shakeCamHandle.Shake(3, 1.5f, 1);

    }

    public void DropHeart(int amount)
    {
        // A chance of 1 passes every roll in SpawnDrop, so the heart always drops.
        EventManager.Instance.SpawnDrop(transform.position, 1, amount, Drop.Heart);
            
    }

}
