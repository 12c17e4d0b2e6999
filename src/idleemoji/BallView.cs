using UnityEngine;

namespace idleemoji
{
    /// <summary>
    /// A ball on the field: shown once bought, it moves, bounces off the walls and hits the circles
    /// that it touches for the ball's boosted damage.
    /// </summary>
    public class BallView : MonoBehaviour
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private float _radius = 0.25f;

        private BallUpgradeable _ball;
        private WallGenerator _walls;
        private Vector2 _direction;
        private float _speedCurrent;
        private bool _isMoving = true;

        public Sprite sprite => _sprite;

        public void Init(BallUpgradeable ball)
        {
            _ball = ball;
            _walls = FindObjectOfType<WallGenerator>();
            var angle = Random.Range(0, 2 * Mathf.PI);
            _direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            BallsController.instance.RegisterBallView(this);
            _ball.onStatsChanged += OnStatsChanged;
            OnStatsChanged();
        }

        private void OnStatsChanged()
        {
            gameObject.SetActive(_ball.level > 0);
            ReadParameters();
        }

        /// <summary>
        /// Size follows the size booster, speed the ball's and the global speed boosters.
        /// </summary>
        public void ReadParameters()
        {
            transform.localScale = Vector3.one * _ball.boosterSize.currentMultiplier;
            _speedCurrent = _ball.speed * _ball.boosterSpeed.currentMultiplier * BallsController.instance.speedBoosterCurrentGlobal;
        }

        public void Disable()
        {
            _isMoving = false;
        }

        public void SetNormal()
        {
            _isMoving = true;
            transform.localScale = Vector3.one;
        }

        private void Update()
        {
            if (!_isMoving) return;
            // Boosters run out on the clock, so their effect is read again each frame.
            ReadParameters();
            var radius = _radius * transform.localScale.x;
            Vector2 pos = (Vector2)transform.position + _direction * (_speedCurrent * Time.deltaTime);

            if (pos.x < _walls.minmin.x + radius || pos.x > _walls.maxmax.x - radius) _direction.x = -_direction.x;
            if (pos.y < _walls.minmin.y + radius || pos.y > _walls.maxmax.y - radius) _direction.y = -_direction.y;
            pos.x = Mathf.Clamp(pos.x, _walls.minmin.x + radius, _walls.maxmax.x - radius);
            pos.y = Mathf.Clamp(pos.y, _walls.minmin.y + radius, _walls.maxmax.y - radius);

            foreach (var c in Physics2D.OverlapCircleAll(pos, radius))
            {
                if (!c.CompareTag("Circle")) continue;
                var away = (pos - (Vector2)c.transform.position).normalized;
                // A ball already moving away from this circle has hit it.
                if (away.x * _direction.x + away.y * _direction.y > 0) continue;
                _direction = away;
                c.GetComponent<Circle>().Hit(_ball.damageCurrentBoosted);
                break;
            }
            transform.position = pos;
        }
    }
}
