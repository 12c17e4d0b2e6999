using System;
using System.Collections;
using UnityEngine;

namespace idleemoji
{
    /// <summary>
    /// Runs delayed actions for code that has no MonoBehaviour of its own.
    /// </summary>
    public class Coroutines : SingletonMono<Coroutines>
    {
        public static void ActionDelayed(Action action, float seconds)
        {
            instance.StartCoroutine(Delayed(action, seconds));
        }

        private static IEnumerator Delayed(Action action, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }
    }
}
