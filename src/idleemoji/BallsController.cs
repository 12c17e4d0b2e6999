/*
 * Loads every ball asset from Resources at Start, sorted by base damage, and creates a UI panel
 * and a scene view for each one. It owns the global touch, speed and income boosters and a global
 * multiplier, and turns damage into income through them. Views added through RegisterBallView form
 * a list that the reparent, reset and refresh methods walk. Id lookups run against the sorted
 * arrays, so an id is a position in base-damage order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace idleemoji
{
	public class BallsController : SingletonMono<BallsController>
	{

		/// <summary>
		/// Factors for the three global boosters, read once in Init.
		/// </summary>
		[SerializeField] private float _touchMultiplier = 6f;
		[SerializeField] private float _speedMultiplier = 2f;
		[SerializeField] private float _incomeMultiplier = 2f;

		private TimeBonus _touchBooster;
		private TimeBonus _speedBooster;
		private TimeBonus _incomeBooster;
		private Multiplier _multiplierGlobal;

		private List<BallView> _ballViews = new List<BallView>();

		/// <summary>
		/// Both arrays are sorted ascending by damageBase, so ids returned below are positions in
		/// that order.
		/// </summary>
		private BallUpgradeable[] _balls;
		private BallUpgradeable[] _normalBalls;
		private BallUpgradeable _ballFirst;

		public TimeBonus touchBooster
		{
			get { return _touchBooster; }
		}

		public TimeBonus speedBooster
		{
			get { return _speedBooster; }
		}

		public TimeBonus incomeBooster
		{
			get { return _incomeBooster; }
		}

		public Multiplier multiplierGlobal
		{
			get { return _multiplierGlobal; }
		}

		public BallUpgradeable ballFirst
		{
			get { return _ballFirst; }
		}

		/// <summary>
		/// Sums dps over every loaded ball, locked ones included. It needs Start to have run, since
		/// _balls is null before Init.
		/// </summary>
		public double dpsTotal
		{
			get
			{
				double dps = 0;
				Debug.Log((_balls != null) + "!!");
				for (int i = 0; i < _balls.Length; i++)
					dps += _balls[i].dps;
				return dps;
			}
		}
		
		public float speedBoosterCurrentGlobal
		{
			get { return _speedBooster.currentMultiplier; }
		}

		private void Awake()
		{
		}

		private void Init()
		{
			_touchBooster = new TimeBonus("_touchBoosterGlobal", _touchMultiplier);
			_speedBooster = new TimeBonus("_speedBoosterGlobal", _speedMultiplier);
			_incomeBooster = new TimeBonus("_incomeBoosterGlobal", _incomeMultiplier);
			_multiplierGlobal = new Multiplier("multiplierGlobal");
			_balls = ResourcesLoader.instance.LoadAll<BallUpgradeable>("EmojiBalls");
			// OrderBy is stable, so balls with equal damageBase keep their load order.
			_balls = _balls.OrderBy(x => x.damageBase).ToArray();
			_normalBalls = ResourcesLoader.instance.LoadAll<BallUpgradeable>("EmojiBalls/Normal");
			_normalBalls = _normalBalls.OrderBy(x => x.damageBase).ToArray();
			// Needs at least one ball under EmojiBalls, or indexing fails.
			_ballFirst = _balls[0];
		}

		private void Start()
		{
			// Init runs here rather than in Awake. The boosters and ball arrays therefore stay
			// null until this Start has run.
			Init();
			for (int i = 0; i < _balls.Length; i++)
			{
				// Stats are loaded before the panel and the view are built from the ball.
				_balls[i].Load(); // Loading all stats
				UIController.instance.GenerateBallPanel(_balls[i]);
				var bv = Instantiate(_balls[i].prefab).GetComponent<BallView>();
				// Each view spawns at a random point within half a unit of the origin on x and y.
				bv.transform.position = new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f), 0);
				bv.Init(_balls[i]);
			}

			// Runs after every ball has loaded its stats.
			SetBallsWithPurchasableSpins();
		}

		public void SetBallsWithPurchasableSpins()
		{
			foreach (var ball in _normalBalls)
			{
				ball.canPurchaseFreeSpins = CanBallHavePurchasableSpins(ball);
			}
		}

		private bool CanBallHavePurchasableSpins(BallUpgradeable ball)
		{
			return false;
		}

		public void HandleDamage(double dmg)
		{
			// A multiplier value of 0 is treated as 1, so an unset multiplier does not zero
			// income. For example, 10 damage with currentMultiplier 2 and multiplier 3 adds 60.
			var income = dmg * _incomeBooster.currentMultiplier * (_multiplierGlobal.value != 0 ? _multiplierGlobal.value : 1);
			CurrencyController.instance.income.Add(income);
		}


		public void RegisterBallView(BallView bw)
		{
			_ballViews.Add(bw);
		}

		public void SetBallsParent(Transform t)
		{
			for (int i = 0; i < _ballViews.Count; i++)
			{
				_ballViews[i].transform.SetParent(t);
				// Each view is reparented first and then disabled.
				_ballViews[i].Disable();
			}
		}

		public void ResetBalls()
		{
			// Views are detached, returned to normal, hidden and moved to the origin; then every
			// ball's stats are reset.
			for (int i = 0; i < _ballViews.Count; i++)
			{
				_ballViews[i].transform.SetParent(null);
				_ballViews[i].SetNormal();
				_ballViews[i].gameObject.SetActive(false);
				_ballViews[i].transform.position = Vector3.zero;
			}
			for (int j = 0; j < _balls.Length; j++)
			{
				_balls[j].ResetStats();
			}
		}

		/// <summary>
		/// Compares by reference against the sorted array and returns -1 when the ball is absent.
		/// </summary>
		public int GetBallId(BallUpgradeable ball)
		{
			for (int i = 0; i < _balls.Length; i++)
				if (_balls[i] == ball) return i;
			return -1;
		}

		public BallUpgradeable GetBall(int id)
		{
			// Returns null for any id outside the array.
			if (id >= 0 && _balls.Length > id) return _balls[id];
			return null;
		}

		/// <summary>
		/// Returns the highest index whose level is non-zero. It returns 0 both when nothing is
		/// unlocked and when only the first ball is.
		/// </summary>
		public int GetBallIdLastUnlocked()
		{
			int idLast = 0;
			for (int i = 0; i < _balls.Length; i++)
				if (_balls[i].level != 0 && i > idLast) idLast = i;
			return idLast;
		}

		/// <summary>
		/// Same rule over the normal-ball array, so 0 also covers the case where none is unlocked.
		/// </summary>
		public int GetNormalBallIdLastUnlocked()
		{
			int idLast = 0;
			for (int i = 0; i < _normalBalls.Length; i++)
				if (_normalBalls[i].level != 0 && i > idLast) idLast = i;
			return idLast;
		}

		public int GetNormalBallId(BallUpgradeable ball)
		{
			for (int i = 0; i < _normalBalls.Length; i++)
				if (_normalBalls[i] == ball) return i;
			return -1;
		}

		public int GetTotalUnlockedBalls()
		{
			int n = 0;
			for (int i = 0; i < _balls.Length; i++)
				if (_balls[i].level != 0) n++;
			return n;
		}

		/// <summary>
		/// Returns the lowest-damage locked ball, or null when every ball is unlocked.
		/// </summary>
		public BallUpgradeable GetFirstLocked()
		{
			for (int i = 0; i < _balls.Length; i++)
				if (_balls[i].level == 0) return _balls[i];
			return null;
		}

		public void ReadBallViewsParameters()
		{
			for (int i = 0; i < _ballViews.Count; i++)
				_ballViews[i].ReadParameters();
		}

		public event Action onBallUpgraded; 

		/// <summary>
		/// Lets other code raise onBallUpgraded; with no subscribers it does nothing.
		/// </summary>
		public void TriggerBallUpgrade()
		{
			if (onBallUpgraded != null) onBallUpgraded.Invoke();
		}
	}
}
