/*
 * A coin pickup. On trigger contact it plays the pickup sound, despawns itself and runs a
 * coroutine on the GameController. The coroutine drops addCount copies of the element from the
 * MapElement pool as a falling display, then credits the coins. Each copy's trigger is off during
 * its fall so it cannot be collected. The trigger is switched back on when the copy is despawned,
 * so the pooled object works again on reuse.
 */
using Assets.Scripts.Audio;
using Assets.Scripts.Ball;
using DG.Tweening;
using PathologicalGames;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.MapElement
{
    public class AddCoinElement : ElementBase
    {
        GameController ballController;
        WealthManager wealthManager;
        private AudioManager audioManager;
        private SpawnPool elementPool;

        /// <summary>
        /// 增加的数量
        /// </summary>
        [Tooltip("增加的数量")]
        public int addCount = 3;

        private void Awake()
        {
            ballController = FindObjectOfType<GameController>();
            wealthManager = FindObjectOfType<WealthManager>();
            audioManager = FindObjectOfType<AudioManager>();
        }

        protected override void OnTriggerEnter2D(Collider2D collision)
        {
            // The pool is looked up the first time the trigger fires.
            if (!elementPool)
            {
                elementPool = PoolManager.Pools["MapElement"];
            }
            base.OnTriggerEnter2D(collision);
            audioManager.Play(AudioPlayType.AddBallElement);
            ballController.StartCoroutine(SpawnCoin());
            ElementManager.DespawnElement(transform);
        }

        IEnumerator SpawnCoin()
        {
            for (int i = 0; i < addCount; i++)
            {
                var coinShow = elementPool.Spawn("AddCoinElement", transform.position, transform.rotation);
                var trigger = coinShow.GetComponent<Collider2D>();
                trigger.enabled = false;
                var shootPoint = ballController.ShootPoint;
                var freeFall = coinShow.DOMoveY(shootPoint.y, 1f).SetEase(Ease.InExpo);
                freeFall.OnComplete(() =>
                {
                    elementPool.Despawn(coinShow);
                    trigger.enabled = true;
                });
                yield return new WaitForSeconds(0.2f);
            }
            // Coins are credited once, after every copy has started falling, scaled by
            // CurrentCoinAchieve and rounded; e.g. 3 × 1.2 = 3.6 gives 4, added to both the total
            // and the level tally.
            var coin = Mathf.RoundToInt(addCount * wealthManager.CurrentCoinAchieve);
            wealthManager.Coin.Value += coin;
            wealthManager.CurrentLevelCoin.Value += coin;
        }
    }
}
