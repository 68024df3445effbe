/*
 * Plays audio clips chosen by name on this object's AudioSource. Start indexes the inspector list
 * by clip name, and PlayClip looks a name up and plays that clip as a one-shot, so overlapping
 * calls layer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCommon
{
    public class AnimationSoundEvent : MonoBehaviour
    {
        public List<AudioClip> audioClips;

        private AudioSource audioSource;
        private Dictionary<string, AudioClip> mapByName;

        public void Start()
        {
            audioSource = GetComponent<AudioSource>();
            mapByName = new Dictionary<string, AudioClip>();
            foreach (AudioClip clip in audioClips)
            {
                // Clip names must be unique, because Dictionary.Add throws on a repeated name.
                mapByName.Add(clip.name, clip);
            }
        }

        public void PlayClip(string name)
        {
            // Unknown names are ignored silently.
            if (mapByName.ContainsKey(name))
            {
                audioSource.PlayOneShot(mapByName[name]);
            }
        }
    }
}
