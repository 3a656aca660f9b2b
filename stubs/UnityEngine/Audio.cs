// Stand-in for Unity: AudioSource and AudioClip (no sound: only what is playing).
using System;

namespace UnityEngine
{
    /// The host makes clips with new AudioClip { name = "..." }, as an imported asset would be.
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        /// Clips have no length here, so Play lasts until Stop or the source is disabled.
        [NonSerialized]
        private bool playing;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }

        public void Play()
        {
            if (CanPlay() && clip != null)
            {
                playing = true;
            }
        }

        public void Stop()
        {
            playing = false;
        }

        /// Fire and forget: a one-shot does not touch clip or playing here.
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }

            // Nothing to record, but a disabled source warns as in Unity.
            CanPlay();
        }

        private bool CanPlay()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source", this);
                return false;
            }

            return true;
        }

        private void OnDisable()
        {
            playing = false;
        }
    }
}
