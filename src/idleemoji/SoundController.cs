using UnityEngine;

namespace idleemoji
{
    public enum SoundType
    {
        CLICK,
    }

    public class SoundController : SingletonMono<SoundController>
    {
        [SerializeField] private AudioSource _source;
        /// <summary>One clip a sound type, in the order of SoundType.</summary>
        [SerializeField] private AudioClip[] _clips;

        public void PlaySound(SoundType type)
        {
            _source.PlayOneShot(_clips[(int)type]);
        }
    }
}
