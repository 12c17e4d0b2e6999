using System;

namespace idleemoji
{
    /// <summary>
    /// A booster that multiplies while active. Its end time is on the real clock and saved under its
    /// key, so it keeps running through a restart.
    /// </summary>
    public class TimeBonus
    {
        private readonly string _key;
        private readonly float _multiplier;
        private DateTime _end;

        public event Action onStatusChanged;

        public TimeBonus(string key, float multiplier)
        {
            _key = key;
            _multiplier = multiplier;
            _end = DataManager.instance.LoadDateTime(key);
        }

        public bool isActiveNow => DateTime.UtcNow < _end;
        public float currentMultiplier => isActiveNow ? _multiplier : 1;
        public float secondsRemaining => isActiveNow ? (float)(_end - DateTime.UtcNow).TotalSeconds : 0;

        public void RenewTime(int seconds)
        {
            _end = DateTime.UtcNow.AddSeconds(seconds);
            DataManager.instance.Save(_end, _key);
            onStatusChanged?.Invoke();
        }
    }
}
