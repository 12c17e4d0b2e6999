using UnityEngine;

namespace idleemoji
{
    /// <summary>
    /// The tap power: upgraded through the slots like a ball, with the same stats and boosters.
    /// </summary>
    [CreateAssetMenu(fileName = "TouchStats", menuName = "TouchParameter", order = 2)]
    public class TouchUpgradeable : BallUpgradeable
    {
    }
}
