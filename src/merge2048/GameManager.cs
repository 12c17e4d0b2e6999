using UnityEngine;

namespace merge2048
{
    /// <summary>
    /// Receives the results of the ads: the rewards, and the ends of videos for the board.
    /// </summary>
    public class GameManager : SingletonMono<GameManager>
    {
        [SerializeField] private int _gameOverReward = 100;

        public int IsCallBack;
        public GAEvent.EAdName VideoType = GAEvent.EAdName.unknow;

        public void RewardVideoGetMoney(bool success)
        {
            if (success) GameDataManager.instance.money += _gameOverReward;
        }

        public void RewardVideoEnd(bool success)
        {
            Debug.Log("reward video end: " + success);
        }

        public void BigVideoEnd(bool success)
        {
            Debug.Log("big video end: " + success);
        }
    }
}
