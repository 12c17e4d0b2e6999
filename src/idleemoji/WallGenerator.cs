using UnityEngine;

namespace idleemoji
{
    /// <summary>
    /// The field's bounds: the corners of the camera's view in world units.
    /// </summary>
    public class WallGenerator : MonoBehaviour
    {
        public Vector2 minmin { get; private set; }
        public Vector2 maxmax { get; private set; }

        private void Awake()
        {
            minmin = Camera.main.ViewportToWorldPoint(Vector3.zero);
            maxmax = Camera.main.ViewportToWorldPoint(Vector3.one);
        }
    }
}
