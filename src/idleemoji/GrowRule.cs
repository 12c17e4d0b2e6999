using System;

namespace idleemoji
{
    /// <summary>
    /// One step of a growth curve: from afterLevel on, each level adds growFactor (isAdd) or grows
    /// by value times growFactor.
    /// </summary>
    [Serializable]
    public struct GrowRule
    {
        public int afterLevel;
        public float growFactor;
        public bool isAdd;
    }
}
