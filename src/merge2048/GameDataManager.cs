using UnityEngine;

namespace merge2048
{
    /// <summary>
    /// The player's saved data: whether ads are on, and the money.
    /// </summary>
    public class GameDataManager : SingletonMono<GameDataManager>
    {
        private const string KEY_MONEY = "money";

        public bool AD = true;

        public int money
        {
            get => PlayerPrefs.GetInt(KEY_MONEY);
            set => PlayerPrefs.SetInt(KEY_MONEY, value);
        }

        public void DoubleMoney()
        {
            money *= 2;
        }
    }
}
