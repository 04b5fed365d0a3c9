/*
 * Plays one-shot sound effects through the object's single AudioSource. The first time a type is
 * requested, its clip is loaded from Resources under Audio/eff/ and cached by type; later requests
 * reuse the cached clip. The mute flag is mirrored onto that same source.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Audio
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioManager : MonoBehaviour
    {
        private readonly Dictionary<AudioPlayType, AudioClip> audioMap = new Dictionary<AudioPlayType, AudioClip>();
        private bool ismute;
        private AudioSource audioSource;

        /// <summary>
        /// 静音
        /// </summary>
        public bool IsMute
        {
            get
            {
                return ismute;
            }
            set
            {
                ismute = value;
                audioSource.mute = value;
            }
        }

        private void Awake()
        {
            audioSource = GetComponent<AudioSource>();
        }

        public void Play(AudioPlayType type, bool isRandomPitch = false)
        {

            var pitch = 1f;
            if (isRandomPitch)
            {
                // Float Random.Range picks a pitch between 0.7 and 1.0 so repeated hits vary;
                // without random pitch the source is reset to 1.
                pitch = Random.Range(0.7f, 1.0f);
                if (audioSource.isPlaying)
                {
                    audioSource.Pause();
                }
            }

            audioSource.pitch = pitch;

            if (audioMap.ContainsKey(type))
            {
                audioSource.PlayOneShot(audioMap[type]);
            }
            else
            {
                // The enum value's name forms the file name, e.g. Audio/eff/AddBallElement.
                var clip = Resources.Load<AudioClip>("Audio/eff/" + type);
                audioMap.Add(type, clip);
                audioSource.PlayOneShot(clip);
            }
        }
    }
}
