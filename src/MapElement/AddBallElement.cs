/*
 * A pickup that, when a trigger touches it, plays the pickup sound, returns itself to the element
 * manager and drops AddCount extra balls into play. The balls spawn at the pickup and fall to the
 * shoot point's height. They are then recalled like any shot ball, so each adds one to the live
 * count and the round waits for them.
 */
using Assets.Scripts.Audio;
using Assets.Scripts.Ball;
using DG.Tweening;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.MapElement
{
    public class AddBallElement : ElementBase
    {
        GameController ballController;
        private AudioManager audioManager;

        /// <summary>
        /// 增加球的数量
        /// </summary>
        [Tooltip("增加球的数量")]
        public int AddCount = 1;

        protected override void OnTriggerEnter2D(Collider2D collision)
        {
            base.OnTriggerEnter2D(collision);
            if (!ballController)
            {
                ballController = FindObjectOfType<GameController>();
            }
            if (!audioManager)
            {
                audioManager = FindObjectOfType<AudioManager>();
            }
            audioManager.Play(AudioPlayType.AddBallElement);
            // The coroutine runs on the GameController, so it is not tied to this element, which
            // is despawned on the next line.
            ballController.StartCoroutine(SpawnBall());
            ElementManager.DespawnElement(transform);
        }

        IEnumerator SpawnBall()
        {
            for (int i = 0; i < AddCount; i++)
            {
                var ball = ballController.SpawnABall(transform.position);
                var shootPoint = ballController.ShootPoint;
                // InExpo easing gives a slow-then-fast fall over 1 s; each ball starts 0.2 s after
                // the previous one.
                var freeFall = ball.transform.DOMoveY(shootPoint.y, 1f).SetEase(Ease.InExpo);
                freeFall.OnComplete(() =>
                {
                    ballController.DespawnABall(ball.transform);
                });
                yield return new WaitForSeconds(0.2f);
            }
        }
    }
}
