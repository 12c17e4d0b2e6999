/*
 * Gives scripts Resources.LoadAll through a scene singleton.
 */
using UnityEngine;

namespace idleemoji
{
    public class ResourcesLoader : SingletonMono<ResourcesLoader>
    {
        public T[] LoadAll<T>(string path) where T : Object => Resources.LoadAll<T>(path);
    }
}
