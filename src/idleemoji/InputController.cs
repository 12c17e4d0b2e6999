/*
 * Turns a mouse press into a hit: Update maps the pointer through the main camera into world
 * space, and the first "Circle" collider within the tap radius takes the tap damage times the
 * global touch booster. Awake loads the tap stats once from Resources and reads their saved state.
 */
using UnityEngine;

namespace idleemoji
{
    /// <summary>
    /// Taps on the field: a tap on a circle hits it for the tap power.
    /// </summary>
    public class InputController : SingletonMono<InputController>
    {
        [SerializeField] private string _touchStatsPath = "TouchStats";
        [SerializeField] private float _tapRadius = 0.05f;

        private TouchUpgradeable _touchStats;

        public TouchUpgradeable touchStats => _touchStats;

        private void Awake()
        {
            _touchStats = Resources.Load<TouchUpgradeable>(_touchStatsPath);
            _touchStats.Load();
        }

        private void Update()
        {
            if (!Input.GetMouseButtonDown(0)) return;
            Vector2 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            foreach (var c in Physics2D.OverlapCircleAll(point, _tapRadius))
            {
                if (!c.CompareTag("Circle")) continue;
                c.GetComponent<Circle>().Hit(_touchStats.damageCurrentBoosted * BallsController.instance.touchBooster.currentMultiplier);
                // Only one circle is hit per press, even when the tap touches several.
                return;
            }
        }
    }
}
