using System;
using System.Collections.Generic;
using UnityEngine;

namespace idleemoji
{
    /// <summary>
    /// Saved values over PlayerPrefs, structured ones as JSON. Holds no state of its own, so it
    /// serves before its Awake.
    /// </summary>
    public class DataManager : SingletonMono<DataManager>
    {
        [Serializable]
        private class Wrapper<T>
        {
            public T value;
        }

        public bool HasKey(string key) => PlayerPrefs.HasKey(key);
        public int GetInt(string key, int defaultValue = 0) => PlayerPrefs.GetInt(key, defaultValue);
        public void SetInt(string key, int value) => PlayerPrefs.SetInt(key, value);
        public bool GetBool(string key) => GetInt(key) == 1;
        public void SetBool(string key, bool value) => SetInt(key, value ? 1 : 0);

        public void Save<T>(T value, string key)
        {
            PlayerPrefs.SetString(key, JsonUtility.ToJson(new Wrapper<T> { value = value }));
        }
        /// <summary>JsonUtility does not serialize DateTime, so it is kept as its binary form.</summary>
        public void Save(DateTime value, string key)
        {
            PlayerPrefs.SetString(key, value.ToBinary().ToString());
        }

        public T Load<T>(string key)
        {
            return PlayerPrefs.HasKey(key) ? JsonUtility.FromJson<Wrapper<T>>(PlayerPrefs.GetString(key)).value : default;
        }
        public double LoadDouble(string key) => Load<double>(key);
        public DateTime LoadDateTime(string key)
        {
            return long.TryParse(PlayerPrefs.GetString(key), out var binary) ? DateTime.FromBinary(binary) : DateTime.MinValue;
        }

        public void SaveArray<T>(List<T> list, string key) => Save(list.ToArray(), key);
        public T[] LoadArray<T>(string key) => Load<T[]>(key) ?? new T[0];
    }
}
