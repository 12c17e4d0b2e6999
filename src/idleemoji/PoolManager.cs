using System.Collections.Generic;
using UnityEngine;

namespace idleemoji
{
    /// <summary>
    /// Reuses copies of a prefab: each prefab has a pool parent that holds its copies.
    /// </summary>
    public class PoolManager : SingletonMono<PoolManager>
    {
        private readonly Dictionary<GameObject, Transform> _parents = new Dictionary<GameObject, Transform>();

        private static Transform ParentOf(GameObject prefab)
        {
            if (!instance._parents.TryGetValue(prefab, out var parent))
            {
                parent = new GameObject("Pool " + prefab.name).transform;
                parent.SetParent(instance.transform);
                instance._parents[prefab] = parent;
            }
            return parent;
        }

        /// <summary>An inactive copy from the pool, or a new one under the pool parent.</summary>
        public static GameObject Get(GameObject prefab)
        {
            var parent = ParentOf(prefab);
            for (int i = 0; i < parent.childCount; i++)
                if (!parent.GetChild(i).gameObject.activeSelf) return parent.GetChild(i).gameObject;

            var copy = Instantiate(prefab);
            copy.SetActive(false);
            copy.transform.SetParent(parent);
            return copy;
        }

        public static T Get<T>(GameObject prefab) => Get(prefab).GetComponent<T>();

        public static void ParentSetOf(GameObject obj, GameObject prefab)
        {
            obj.transform.SetParent(ParentOf(prefab));
        }
    }
}
