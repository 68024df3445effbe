/*
 * Plays sounds through AudioSources added to this GameObject. Play sends fire-and-forget clips
 * through one shared source. PlayFancy adds a new source for each call, records it in voices and
 * returns a Handle that can adjust or stop it. Update destroys each recorded source that is no
 * longer playing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCommon
{
    // Plays one-shot sounds, and controllable voices (one AudioSource each) that are removed when they end.
    public class SimpleAudioManager : MonoBehaviour
    {
        public class Handle
        {
            private readonly AudioSource source;

            public Handle(AudioSource source)
            {
                this.source = source;
            }

            /// <summary>
            /// Once Update has destroyed the source, Unity's null check fails, so this reads 0 and
            /// ignores writes.
            /// </summary>
            public float volume
            {
                get { return source ? source.volume : 0f; }
                set { if (source) source.volume = value; }
            }

            public bool isPlaying
            {
                get { return source && source.isPlaying; }
            }

            public void Stop()
            {
                if (source)
                {
                    source.Stop();
                }
            }
        }

        private AudioSource oneShotSource;
        private readonly List<AudioSource> voices = new List<AudioSource>();

        public void Play(AudioClip clip, float volume = 1f)
        {
            if (!oneShotSource)
            {
                // The shared source is added on first use and then kept; Update never destroys it
                // because it is not in voices.
                oneShotSource = gameObject.AddComponent<AudioSource>();
            }
            oneShotSource.PlayOneShot(clip, volume);
        }

        public Handle PlayFancy(AudioClip sound, float volume = 1f, bool loop = false, float pitch = 1f, float delay = 0f)
        {
            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.clip = sound;
            source.volume = volume;
            source.loop = loop;
            source.pitch = pitch;
            source.PlayDelayed(delay);
            voices.Add(source);
            return new Handle(source);
        }

        public void Update()
        {
            // FindAll builds a separate list first, because removing from voices while enumerating
            // it would throw.
            foreach (AudioSource source in voices.FindAll(s => !s.isPlaying))
            {
                voices.Remove(source);
                Destroy(source);
            }
        }
    }
}
