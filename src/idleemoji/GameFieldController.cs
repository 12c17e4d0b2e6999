/*
 * Runs the play field: pooled circles are spawned in rings around the origin, their health is
 * summed into a level total, and the level advances once damage reported through HandleDamage
 * drains that total and no listed circle is still active. Circle positions and remaining health
 * are written through DataManager on pause, quit and destroy, and read back in Start, which
 * otherwise generates a fresh field. Start and resume also compare the saved last-visit time with
 * now to offer an idle reward based on BallsController rates. A reset coroutine spins the field
 * away, clears circles, balls and currencies, and restarts the level count, with
 * _isResetInProgress blocking level checks meanwhile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Collections;

namespace idleemoji {


    public class GameFieldController : SingletonMono<GameFieldController> {

        /////////////////// Circles ///////////////////
        [SerializeField]                                private GameObject _prefabCircle;
        /// <summary>
        /// _GetGrowForLevel stops at the first rule whose afterLevel is above the level, so these
        /// rules need to be sorted ascending by afterLevel.
        /// </summary>
        [SerializeField]                                private GrowRule[] _circleGrowRules;
        [SerializeField]                                private WallGenerator _wallGen;
        /// <summary>
        /// _borderOffset keeps radial spawns this far inside the wall bounds; _circleOffset is an
        /// extra gap added both to the ring step and to the overlap test radius.
        /// </summary>
        [SerializeField]                                private float _borderOffset = 0.3f;
        [SerializeField]                                private float _circleOffset;
        [SerializeField]                                private int _circleHealthBase;
        [SerializeField]                                private float _circleSpawnRandomOffset = 0.2f;
        [SerializeField]                                private Transform _handPoint;   
        /// <summary>
        /// World radius of one circle, set in Start from the collider radius times the prefab's x
        /// scale; it stays zero until then.
        /// </summary>
        private float _circleSize;
        /// <summary>
        /// Holds every circle spawned for the current level, including ones already deactivated,
        /// which is why isNoCircles checks activeInHierarchy instead of the count.
        /// </summary>
        private List<GameObject> _circlesList = new List<GameObject>();

        /////////////////// Level ///////////////////
        private int _levelCurrent;
        public int levelCurrent =>_levelCurrent;
        public event Action<int> onLevelUp;
        public event Action<float> onLevelProgressChanged;
        /// <summary>
        /// _hpTotal is the summed starting health of the level's circles and _hpCurrent is what
        /// remains after damage.
        /// </summary>
        private double _hpTotal;
        private double _hpCurrent;
        public float levelProgress {
            get {
                // Returns 0 when the total is zero; for example 50 left of 200 gives 0.25.
                return _hpTotal != 0 ? (float)(_hpCurrent / _hpTotal) : 0;
            }
        }
        //DATA KEYS
        private const string KEY_LEVEL_CURRENT          = "levelCurrent";
        private const string KEY_LEVEL_CIRCLES          = "levelCirclesMap";
        private const string KEY_DATETIME_LASTVISIT     = "datetimeLastVisited";
        private const string KEY_WAS_SHOWING_AD_LAST_VISIT = "wasShowingAdLastVisit";
        private const string KEY_WAS_PURCHASING_IAP_LAST_VISIT = "wasPurchasingIAPLastVisit";

        /////////////////// Particles ///////////////////
        [SerializeField]                                private GameObject _particleTap;
        [SerializeField]                                private GameObject _particleDestroy;

        /// <summary>
        /// Saved form of one circle; hp is kept as a string and parsed back with double.TryParse in
        /// LoadLevel.
        /// </summary>
        [Serializable]
        private struct CircleData {
            public Vector3 pos;
            public string hp;
        }

        /// <summary>
        /// The level is read here, before Start, so the GetGrowed calls inside LoadLevel or
        /// GenerateCircles already use the saved level.
        /// </summary>
        private void Awake() {
            //Init
            _levelCurrent = DataManager.instance.GetInt(KEY_LEVEL_CURRENT);

            //Balls never collide
            Physics2D.SetLayerCollisionMask(5, ~(1 << 5));
        }

        /// <summary>
        /// Order matters here: _circleSize must be set before any spawn or overlap test,
        /// CheckFirstStart may add a circle at the hand point before LoadLevel runs, and
        /// CheckLastVisit reads the time stored by the previous session.
        /// </summary>
        private void Start() {
            AdNetworksManager.instance.ShowBanner();
            //Get circle size
            _circleSize = _prefabCircle.GetComponent<CircleCollider2D>().radius * _prefabCircle.transform.localScale.x;

            if(_wallGen == null) {
                _wallGen = FindObjectOfType<WallGenerator>();
            }

            CheckFirstStart();

            //Load saved data
            LoadLevel();

            CheckLastVisit();
        }

        /// <summary>
        /// On pause, saves the field and the current time, and records whether an interstitial or
        /// rewarded video was showing; on resume, CheckLastVisit runs two frames later.
        /// </summary>
        private void OnApplicationPause(bool pause) {
            if(pause) {
                SaveLevel();
                SaveDateCurrent();
                DataManager.instance.Save(AdNetworksManager.instance.interstitial.isShowing || AdNetworksManager.instance.rewardedVideo.isShowing, KEY_WAS_SHOWING_AD_LAST_VISIT);
            } else {
                StartCoroutine(Wait(CheckLastVisit));
            }
        }

        /// <summary>
        /// Yields two frames, then invokes the action if it is not null.
        /// </summary>
        private IEnumerator Wait(Action a) {
            yield return null;
            yield return null;
            a?.Invoke();
        }

        private void OnApplicationQuit() {
            SaveDateCurrent();
            SaveLevel();
        }

        private void OnDestroy() {
            SaveDateCurrent();
            SaveLevel();
        }

        /// <summary>
        /// Runs only while the firstStarted flag is unset, spawning one circle at _handPoint and
        /// then setting the flag so this happens once.
        /// </summary>
        private void CheckFirstStart() {
            if(!DataManager.instance.GetBool("firstStarted")) {

                SpawnCircle(_handPoint.position);
                DataManager.instance.SetBool("firstStarted", true);
            }
        }
    
        private void GenerateCircles() {
            GenerateCirclesRadial();
        }

        [SerializeField] int _minBalls = 13;
        [SerializeField] int _maxBalls = 15;

        /// <summary>
        /// Grid layout: rows is the rounded square root of the ball count, and extra balls go one
        /// per row from the top. For example, 14 balls gives 4 rows with 3 per row and rest 2, so
        /// the rows hold 4, 4, 3 and 3, each ball jittered within its cell.
        /// </summary>
        private void GenerateCirclesSquare() {
            float angle = 0f;
            float r = 0.5f;
            int currentBalls = 0;
            // Widening the range by 0.49 on each side lets rounding produce every whole count from
            // _minBalls to _maxBalls; with 13 and 15, values from 12.51 to 15.49 round to 13, 14
            // or 15.
            int balls = Mathf.RoundToInt(Random.Range(_minBalls - 0.49f, _maxBalls + 0.49f));
            Debug.Log(balls + " <<<<<<<");
            int rows = Mathf.RoundToInt(Mathf.Sqrt(balls));
            float heightStep;
            heightStep = (_wallGen.maxmax.y - _wallGen.minmin.y) / rows;
            float width = _wallGen.maxmax.x - _wallGen.minmin.x;
            int valuesPerRow = balls / rows;
            int rest = balls - valuesPerRow * rows;
            for (int i = 0; i < rows; i++) {
                float rowHeight = _wallGen.maxmax.y - heightStep * 0.5f - i * heightStep;
                // Adds one extra ball while rest is positive, decrementing rest each time.
                int neededCirclesInRow = valuesPerRow + (rest > 0 ? rest-- > 0 ? 1 : 0 : 0);
                float sectorStartWidth = _wallGen.minmin.x + width / neededCirclesInRow * 0.5f;
                float stepWidth = width / neededCirclesInRow;
                float offsetX = stepWidth * 0.5f - r * 0.5f;
                float offsetY = heightStep * 0.5f - r * 0.5f;
                for (int x = 0; x < neededCirclesInRow; x++) {
                    Vector2 spawnPos = new Vector2(sectorStartWidth + x * stepWidth + Random.Range(-offsetX, offsetX), rowHeight + Random.Range(-offsetY, offsetY));

                    SpawnCircle(spawnPos);
                    currentBalls++;
                }
            }
        }

        /// <summary>
        /// Walks rings outward from the origin in 2-degree steps, starting at radius 0.5 and
        /// widening by _circleSize + _circleOffset per ring until the radius reaches 10. Each point
        /// is jittered, then skipped if it overlaps a circle, falls outside the wall bounds, or
        /// comes after the ball quota is filled.
        /// </summary>
        private void GenerateCirclesRadial() {
            float angle = 0f;
            float r = 0.5f;
            Vector2 currentCirclePos;
            int currentBalls = 0;
            int balls = Mathf.RoundToInt(Random.Range(_minBalls - 0.49f, _maxBalls + 0.49f));
            Debug.Log(balls + " <<<<<<<");
            while(r < 10) {
                while(angle < 360) {
                    //Following polar coordinates
                    currentCirclePos.x = r * Mathf.Cos(Mathf.PI / 180 * angle);
                    currentCirclePos.y = r * Mathf.Sin(Mathf.PI / 180 * angle);
                    currentCirclePos.x += Random.Range(-_circleSpawnRandomOffset, _circleSpawnRandomOffset);
                    currentCirclePos.y += Random.Range(-_circleSpawnRandomOffset, _circleSpawnRandomOffset);
                    angle += 2;

                    // The angle has already been advanced, so continue moves straight on to the
                    // next point.
                    if(isCirclesDetected(currentCirclePos)) continue;
                    
                    // The bottom bound carries an extra 0.3 margin that the other three sides do
                    // not.
                    if(currentCirclePos.x < _wallGen.minmin.x + _circleSize + _borderOffset || currentCirclePos.x > _wallGen.maxmax.x - _circleSize - _borderOffset ||
                        currentCirclePos.y < _wallGen.minmin.y + 0.3f + _circleSize + _borderOffset || currentCirclePos.y > _wallGen.maxmax.y - _circleSize - _borderOffset) continue;

                    // Once the quota is met, the loops still visit the remaining points but spawn
                    // nothing.
                    if(currentBalls >= balls) continue;

                    SpawnCircle(currentCirclePos);
                    currentBalls++;
                }

                angle = 0;
                r += _circleSize + _circleOffset;
            }
        }
        
        /// <summary>
        /// Returns true if any collider tagged Circle lies within _circleSize + _circleOffset of
        /// pos.
        /// </summary>
        private bool isCirclesDetected(Vector2 pos) {
            Collider2D[] arr = Physics2D.OverlapCircleAll(pos, _circleSize + _circleOffset);
            foreach(Collider2D c in arr) {
                if(c.CompareTag("Circle")) return true;
            }
            return false;
        }

        /// <summary>
        /// Takes a pooled circle, gives it health for the current level and adds that to _hpTotal;
        /// _hpCurrent is then reset to the new total, so any damage already counted is discarded
        /// and LoadLevel corrects both values afterwards.
        /// </summary>
        private Circle SpawnCircle(Vector2 pos) {
            Circle c = PoolManager.Get<Circle>(_prefabCircle);
            c.transform.position = pos;

            // Passing -1 makes GetGrowed use levelCurrent.
            double health = GetGrowed(_circleHealthBase, _circleGrowRules, -1);
            _hpTotal += health;
            _hpCurrent = _hpTotal;
            c.SetHealth(health);
            c.gameObject.SetActive(true);
            _circlesList.Add(c.gameObject);

            return c;
        }

        /// <summary>
        /// Returns true when the list is empty or every listed circle is inactive.
        /// </summary>
        private bool isNoCircles() {
            for(int i = 0; i < _circlesList.Count; i++) {
                if(_circlesList[i].activeInHierarchy) return false;
            }
            return true;
        }

        /// <summary>
        /// Progress is reported before the level check, so listeners get the drained value even
        /// when a new level follows.
        /// </summary>
        public void HandleDamage(double dmg) {
            _hpCurrent -= dmg;
            onLevelProgressChanged?.Invoke(levelProgress);
            CheckNewLevel();
        }
    
        private void CheckNewLevel() {
            // A remaining value of up to 1 still counts as finished; the reset flag stops a
            // level-up while RotatorReset is clearing the field.
            if(_hpCurrent <= 1 && isNoCircles() && !_isResetInProgress) {
                NewLevel();
            }
        }

        /// <summary>
        /// Both callers arrive with every listed circle inactive, so the list is only cleared. The
        /// new level is saved before circles are generated, so their health grows for that level.
        /// </summary>
        private void NewLevel() {
            _circlesList.Clear();
            _hpCurrent = 0;
            _hpTotal = 0;

            _levelCurrent++;
            DataManager.instance.SetInt(KEY_LEVEL_CURRENT, _levelCurrent);
            onLevelUp?.Invoke(_levelCurrent);
            GenerateCircles();
        }

        /// <summary>
        /// Unlike NewLevel, circles here may still be in play, so they are deactivated first.
        /// </summary>
        public void AddLevel(int value) {
            for(int i = 0; i < _circlesList.Count; i++) {
                _circlesList[i].SetActive(false);
            }
            _circlesList.Clear();
            _hpCurrent = 0;
            _hpTotal = 0;

            // Skips levels at once; circles still on the field are switched off and dropped from
            // the list.
            _levelCurrent += value;
            DataManager.instance.SetInt(KEY_LEVEL_CURRENT, _levelCurrent);
            onLevelUp?.Invoke(_levelCurrent);
            GenerateCircles();
        }

        /// <summary>
        /// Places a pooled destroy or tap effect at pos and activates it.
        /// </summary>
        public void SpawnParticle(bool isDestroy, Vector2 pos) {
            GameObject g = PoolManager.Get(isDestroy ? _particleDestroy : _particleTap);
            g.transform.position = pos;
            g.SetActive(true);
        }

        #region Save
        private const string KEY_SAVE_HPTOTAL = "level_total_hp";

        /// <summary>
        /// Stores only active circles, with position and current health as a string, plus _hpTotal;
        /// an empty list makes the next LoadLevel generate a new field.
        /// </summary>
        private void SaveLevel() {
            List<CircleData> CircleDataList = new List<CircleData>();
            for(int i = 0; i < _circlesList.Count; i++) {
                if(_circlesList[i].activeInHierarchy) {
                    CircleData cd = new CircleData();
                    cd.pos = _circlesList[i].transform.position;
                    cd.hp = _circlesList[i].GetComponent<Circle>().healthCurrent.ToString();
                    CircleDataList.Add(cd);
                }
            }

            DataManager.instance.SaveArray(CircleDataList, KEY_LEVEL_CIRCLES);
            DataManager.instance.Save(_hpTotal, KEY_SAVE_HPTOTAL);
        }

        /// <summary>
        /// Respawns saved circles, then overwrites their health with the saved values, falling back
        /// to 1 when a string will not parse; for example, saved values 30 and "x" give an hpsum of
        /// 31. The saved list is emptied right away, so a later start generates a new field unless
        /// SaveLevel writes again. _hpCurrent becomes the parsed sum, and _hpTotal is replaced by
        /// the saved total, superseding the adjustments made in the loop.
        /// </summary>
        private void LoadLevel() {
            CircleData[] ctList = DataManager.instance.LoadArray<CircleData>(KEY_LEVEL_CIRCLES);

            if(ctList.Length > 0) {
                var hp = 0d;
                var hpsum = 0d;
                var hpFromString = 0d;

                for(int i = 0; i < ctList.Length; i++) {
                    var spawnedCircle = SpawnCircle(ctList[i].pos);
                    hp = spawnedCircle.healthCurrent;
                    
                    if(!double.TryParse(ctList[i].hp, out hpFromString)) {
                        hpFromString = 1;
                    }
                    
                    spawnedCircle.SetHealthCurrent(hpFromString);
                    hpsum += hpFromString;

                    _hpTotal -= hp - hpFromString;
                }
                DataManager.instance.SaveArray(new List<CircleData>(), KEY_LEVEL_CIRCLES);

                if(_hpCurrent != hpsum) {
                    _hpCurrent = hpsum;
                }

                _hpTotal = DataManager.instance.LoadDouble(KEY_SAVE_HPTOTAL);

                onLevelProgressChanged?.Invoke(levelProgress);
            } else {
                GenerateCircles();
            }
            
        }

        public void SaveDateCurrent() {
            DataManager.instance.Save(DateTime.UtcNow, KEY_DATETIME_LASTVISIT);
        }

        /// <summary>
        /// Skipped while the tutorial panel is open or when no visit time is stored. The panel is
        /// offered after more than 5 seconds away when neither the ad flag nor the purchase flag
        /// was saved, or after more than 90 seconds regardless. The amount is seconds away times
        /// dpsTotal times the global multiplier, truncated; for example, 120 s at 10 dps with
        /// multiplier 2 gives 2400.
        /// </summary>
        private void CheckLastVisit() {
            if(UIController.instance.isTutorialPanelActive) return;

            var lastVisitDateTime = DataManager.instance.LoadDateTime(KEY_DATETIME_LASTVISIT);
            if(lastVisitDateTime == DateTime.MinValue) return;
            
            var wasShowingAdLastVisit = DataManager.instance.Load<bool>(KEY_WAS_SHOWING_AD_LAST_VISIT);
            var wasPurchasingIAPLastVisit = DataManager.instance.Load<bool>(KEY_WAS_PURCHASING_IAP_LAST_VISIT);
            var secondsFromLastVisit = (DateTime.UtcNow - lastVisitDateTime).TotalSeconds;

            if(!wasShowingAdLastVisit && !wasPurchasingIAPLastVisit && secondsFromLastVisit > 5 || secondsFromLastVisit > 90) {
                var finalTime = Math.Truncate(secondsFromLastVisit * BallsController.instance.dpsTotal * BallsController.instance.multiplierGlobal.value);
                UIController.instance.ShowPanelReturn(finalTime);
            }
        }

        #endregion



        /////////////////// Time Warp ///////////////////
        public event Action onTimeWarp;
        /// <summary>
        /// Credits the earnings of the given hours at once: hours times 3600 seconds, times dps and
        /// the multiplier, truncated. For example, 2 hours at 5 dps with multiplier 1 gives 36000.
        /// </summary>
        public void TimeWarp(int hours) {            
            int seconds = hours * 60 * 60;

            double coins = Math.Truncate(seconds * BallsController.instance.dpsTotal * BallsController.instance.multiplierGlobal.value);

            CurrencyController.instance.credits.Add(coins);
        }

        /////////////////// Reset ///////////////////
        [SerializeField]                            private Transform _resetRotator;
        [SerializeField]                            private ParticleSystem _particlesReset;

        /// <summary>
        /// Circles and balls are parented under _resetRotator so the coroutine can spin and shrink
        /// them together; income and credits are emptied before it starts.
        /// </summary>
        public void ResetPlay() {
            for(int i = 0; i < _circlesList.Count; i++) {
                _circlesList[i].transform.SetParent(_resetRotator);
            }
            CurrencyController.instance.income.Consume(CurrencyController.instance.income.count);
            CurrencyController.instance.credits.Consume(CurrencyController.instance.credits.count);
            BallsController.instance.SetBallsParent(_resetRotator);
            _particlesReset.Play();

            StartCoroutine(RotatorReset());
        }

        private bool _isResetInProgress;
        public bool isResetInProgress =>_isResetInProgress;
        public event Action<bool> onReset;

        /// <summary>
        /// For 5 seconds, rotates the rotator clockwise at 30 degrees per second and scales it from
        /// 1 to 0, then restores its scale. After that it returns the circles to the pool with zero
        /// rotation, resets the balls, and a frame later deactivates whatever still sits under the
        /// rotator. Income is consumed again, the flag is cleared, and the level is set to 0 so
        /// that NewLevel raises it to 1.
        /// </summary>
        private IEnumerator RotatorReset() {
            _isResetInProgress = true;
            onReset?.Invoke(_isResetInProgress);

            float timer = 0;
            while(timer < 5) {
                yield return null;
                timer += Time.deltaTime;
                _resetRotator.Rotate(Vector3.forward, Time.deltaTime * -30);
                _resetRotator.localScale = Mathf.Lerp(1, 0, timer / 5) * Vector3.one;
            }
            _resetRotator.localScale = Vector3.one;

            for(int i = 0; i < _circlesList.Count; i++) {
                // Reparenting each circle back to its pool takes it out of the rotator's children,
                // so the child loop below does not handle it.
                PoolManager.ParentSetOf(_circlesList[i], _prefabCircle);
                _circlesList[i].transform.eulerAngles = Vector3.zero;
                _circlesList[i].SetActive(false);
            }
            _circlesList.Clear();
            BallsController.instance.ResetBalls();
            yield return null;
            for(int i = 0; i < _resetRotator.childCount; i++) {
                _resetRotator.GetChild(i).gameObject.SetActive(false);
            }


            InputController.instance.touchStats.ResetStats();
            CurrencyController cc = CurrencyController.instance;
            cc.income.Consume(cc.income.count);

            _isResetInProgress = false;
            onReset?.Invoke(_isResetInProgress);

            _levelCurrent = 0;
            NewLevel();
        }

        /// <summary>
        /// Read from and written to DataManager on every access, with no cached copy.
        /// </summary>
        public int unlocksCount {
            get => DataManager.instance.GetInt("unlocksCount");
            set {
                DataManager.instance.SetInt("unlocksCount", value);
                Debug.Log("Unlock");
            }
        }

        private int _collectCounter;

        /// <summary>
        /// Every third increment from zero shows an interstitial and resets the count, as in 1, 2,
        /// 3, then the ad and back to 0; setting 0 does nothing because of the &gt; 0 check.
        /// </summary>
        public int collectCounter {
            get => _collectCounter;
            set {
                _collectCounter = value;
                if(_collectCounter % 3 == 0 && _collectCounter > 0) {
                    _collectCounter = 0;
                    AdNetworksManager.instance.ShowInterstitial();
                }
            }
        }

        /// <summary>
        /// Returns the last rule whose afterLevel is at most level, or index 0 when none qualify.
        /// With afterLevel values 0, 10 and 25, level 12 picks the second rule.
        /// </summary>
        private GrowRule _GetGrowForLevel(int level, GrowRule[] rules) {
            int ruleIndex = 0;
            for(int i = 0; i < rules.Length; i++) {
                if(level >= rules[i].afterLevel) {
                    ruleIndex = i;
                    continue;
                } else {
                    break;
                }
            }
            return rules[ruleIndex];
        }

        /// <summary>
        /// Compounds baseValue once per level below the target, using each level's rule as either
        /// an added amount or a multiplied fraction, and rounds after every step. For example, base
        /// 10 with a multiplicative factor of 0.15 at level 2 goes 10 to 11.5, rounded to 12, then
        /// to 13.8, rounded to 14.
        /// </summary>
        public double GetGrowed(double baseValue, GrowRule[] rules, int level = -1) {
            if(level < 0) level = levelCurrent;
            double newValue = baseValue;
            for(int i = 0; i < level; i++) {
                GrowRule gr = _GetGrowForLevel(i, rules);
                
                if(gr.isAdd) newValue += gr.growFactor;
                else newValue += newValue * gr.growFactor;

                // Rounds half up: a fraction of 0.5 or more adds the rest up to the next whole
                // number, and a smaller fraction is subtracted, so 13.8 gains 0.2 and 13.3 loses
                // 0.3.
                var roundUp = (newValue % 1) >= 0.5 ? (1 - (newValue % 1)) : -(newValue % 1);
                newValue += roundUp;
            }
            return newValue;
        }
    }
}
