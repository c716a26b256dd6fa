/*
 * Draws a boss health bar by sliding its fill image left as the boss loses health, shows the
 * number when a text object is set, and fades out once health reaches zero. SetEnemy picks the
 * first EntityController under the EnemyContainer object, Update redraws every frame, and Activate
 * replays the fade-in.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BossBarUI : MonoBehaviour
{
	
	[SerializeField] private GameObject _hpBar;
	[SerializeField] private GameObject _optionalHpText;
	[SerializeField] private TextMeshProUGUI _bossName;
	[SerializeField] private float _maxPixelBar = 55f;
	private readonly float _pixelUnit = .065f;
	private float _relativePercent;
	private int _bossHealth;
	private float _maxBossHealth;
	private EntityController _bossController;
	private Vector2 _defaultPos;
	private bool _isOver;
	private Animator _anim;
	// Start is called before the first frame update
	void Start()
	{
		_defaultPos = transform.position;
		_anim = this.gameObject.GetComponent<Animator>();
	}

	public void Activate()
	{
		_anim.Play("FadeIn");
		_isOver = false;
	}

	public void SetEnemy()
	{
		_bossController = GameObject.FindGameObjectWithTag("EnemyContainer").GetComponentInChildren<EntityController>();
		_bossHealth = _bossController.GetCurrentHp();
		_relativePercent = _bossHealth / _maxPixelBar;
		_maxBossHealth = _bossController.GetMaxHp();
	}

	public void SetEnemyName(string enemyName)
	{
		_bossName.text = enemyName;
	}

	// Update is called once per frame
	void Update()
	{
		if(_bossController == null)
		{
			return;
		}
		
		// Maps health onto _maxPixelBar whole steps of _pixelUnit each. Example: max 200, bar 55
		// and health 100 give 27.5, rounded to 28 steps, so the offset is -0.065 × 27 = -1.755.
		// Full health gives 0, and zero health gives -3.575.
		_relativePercent = _maxBossHealth / _maxPixelBar;
		_bossHealth = _bossController.GetCurrentHp();
		float pixels = _bossHealth / _relativePercent;
		pixels = (float)Math.Round(pixels, 0);
		float pixelBar = -_pixelUnit * (_maxPixelBar - pixels);
		_hpBar.GetComponent<RectTransform>().anchoredPosition = new Vector3(pixelBar, 0 , 0);
		if(_optionalHpText != null)
		{
			_optionalHpText.GetComponent<TextMeshProUGUI>().text = _bossHealth.ToString();
		}
		
		// _isOver makes the fade-out play only once; Activate clears it.
		if(_bossHealth <= 0 && !_isOver)
		{
			_isOver = true;
			_anim.Play("FadeOut");
		}
	}
}
