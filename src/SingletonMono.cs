using UnityEngine;

/// <summary>
/// A MonoBehaviour with one scene-wide instance: the scene's object of T, found once; where the
/// scene holds none, one is made on a new GameObject.
/// </summary>
public class SingletonMono<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();
            return _instance;
        }
    }
}
