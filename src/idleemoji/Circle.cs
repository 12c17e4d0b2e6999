using System;
using UnityEngine;
using UnityEngine.UI;

namespace idleemoji
{
    /// <summary>
    /// A circle on the field: balls and taps hit it until its health is gone.
    /// </summary>
    public class Circle : MonoBehaviour
    {
        [SerializeField] private Text _textHealth;
        private double _healthCurrent;

        public double healthCurrent => _healthCurrent;

        public void SetHealth(double health)
        {
            SetHealthCurrent(health);
        }

        public void SetHealthCurrent(double health)
        {
            _healthCurrent = health;
            _textHealth.text = health.ToStringShorten();
        }

        /// <summary>
        /// Health falls by the damage, never below zero; the damage dealt becomes level progress
        /// and income. At zero the circle switches off first, so the field can see it is cleared.
        /// </summary>
        public void Hit(double damage)
        {
            var dealt = Math.Min(damage, _healthCurrent);
            SetHealthCurrent(_healthCurrent - dealt);
            var isDestroyed = _healthCurrent <= 0;
            GameFieldController.instance.SpawnParticle(isDestroyed, transform.position);
            if (isDestroyed) gameObject.SetActive(false);

            GameFieldController.instance.HandleDamage(dealt);
            BallsController.instance.HandleDamage(dealt);
        }
    }
}
