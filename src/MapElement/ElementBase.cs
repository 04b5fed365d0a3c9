/*
 * Base behaviour for map pieces: on Start it finds the scene's element manager and audio manager
 * and builds two paused outline tweens, one fading the outline colour to white and one growing its
 * size to 3, each over 0.1 seconds. Both a collision and a trigger entry run the same effect,
 * which plays the tweens forward, then back, with a collision sound.
 */
using System;
using Assets.Scripts.Audio;
using CollisionCheck;
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.MapElement
{
    public abstract class ElementBase : MonoBehaviour
    {
        protected MapElementManager ElementManager;
        protected AudioManager AudioManager;

        public ElementType Type { get; set; }
        public bool IsDespawn { get; set; }
        public int Index { get; set; }

        protected SpriteOutline Outline;
        protected Tweener FadeOutline;
        protected Tweener ExpandOutline;

        private void Start()
        {
            // Both managers are found by searching the scene, so they stay null until Start has
            // run.
            ElementManager = FindObjectOfType<MapElementManager>();
            AudioManager = FindObjectOfType<AudioManager>();
            LoadOutline();
        }

        protected virtual void LoadOutline()
        {
            Outline = GetComponentInChildren<SpriteOutline>();
            if (!Outline) return;
            FadeOutline = DOTween.To(() => Outline.color, x => Outline.color = x, Color.white,
                .1f);
            ExpandOutline = DOTween.To(() => Outline.outlineSize, x => Outline.outlineSize = x, 3,
                .1f);
            // Keeping the tweens alive and paused lets the same two tweens be played forward and
            // backward on every hit instead of being rebuilt.
            FadeOutline.SetAutoKill(false).Pause();
            ExpandOutline.SetAutoKill(false).Pause();
        }

        protected virtual void OnCollisionEnter2D(Collision2D collision)
        {
            PlayCollisionTweener();
        }

        private void PlayCollisionTweener()
        {
            // Pieces without an outline child have no tweens to play.
            if (FadeOutline == null) return;
            FadeOutline.PlayForward();
            ExpandOutline.PlayForward();
            // When the forward run finishes, both tweens reverse toward the original colour and
            // size, and the collision sound plays.
            FadeOutline.OnComplete(() =>
            {
                FadeOutline.PlayBackwards();
                ExpandOutline.PlayBackwards();
                AudioManager.Play(AudioPlayType.ElementCollision, true);
            });
        }

        protected virtual void OnTriggerEnter2D(Collider2D collision)
        {
            PlayCollisionTweener();
        }
    }
}
