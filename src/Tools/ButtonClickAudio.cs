/*
 * Plays the button-click sound through the scene's AudioManager each time the Button on this
 * object is clicked. RequireComponent guarantees that the Button exists.
 */
using Assets.Scripts.Audio;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Tools
{
    [RequireComponent(typeof(Button))]
    public class ButtonClickAudio : MonoBehaviour
    {
        AudioManager audioManager;

        void Start()
        {
            audioManager = FindObjectOfType<AudioManager>();
            Button btn = GetComponent<Button>();
            btn.onClick.AddListener(() =>
             {
                 audioManager.Play(AudioPlayType.ButtonClick, false);
             });
        }
    } 
}
