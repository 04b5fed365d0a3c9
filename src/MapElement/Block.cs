/*
 * A numbered block that loses CurrentBallPower from its number on each collision. Once the number
 * reaches zero or below, it is handed to ElementManager.DespawnBlock. Setting Num refreshes the
 * label, rounded up, and picks a sprite from BlockSpriteList by which IntervalChangeSprite band
 * the number falls in.
 */
using Assets.Scripts.Ball;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.MapElement
{
    public class Block : ElementBase
    {
        /// <summary>
        /// 更改颜色的数量间隔
        /// </summary>
        [Tooltip("更改颜色的数量间隔")]
        public int IntervalChangeSprite = 5;

        /// <summary>
        /// 块数量的倍数
        /// </summary>
        [Tooltip("块数量的倍数")]
        public int NumMultiple = 1;

        /// <summary>
        /// 数量颜色改变列表 根据长度
        /// </summary>
        [Tooltip("块精灵列表 根据数量判断颜色")]
        public List<Sprite> BlockSpriteList;

        protected WealthManager wealthManager;
        private SpriteRenderer spriteRenderer;
        private float num;
        private TextMesh numText;

        public float Num
        {
            get
            {
                return num;
            }
            set
            {
                num = value;
                if (!numText)
                {
                    numText = GetComponentInChildren<TextMesh>();
                }
                // The label rounds up, so 2.5 shows 3 and a remaining 0.5 still shows 1.
                numText.text = Mathf.CeilToInt(num).ToString();

                if (!spriteRenderer)
                {
                    spriteRenderer = GetComponentInChildren<SpriteRenderer>();
                }

                // With the default interval of 5, sprite i is used when num is at most 5 × (i +
                // 1). With four sprites, 7 picks sprite 1, and 25 matches none, so the last sprite
                // set inside the loop stays. An empty list leaves the sprite unchanged.
                for (int i = 0; i < BlockSpriteList.Count; i++)
                {
                    if (num <= IntervalChangeSprite * (i + 1))
                    {
                        spriteRenderer.sprite = BlockSpriteList[i];
                        break;
                    }
                    spriteRenderer.sprite = BlockSpriteList[BlockSpriteList.Count - 1];
                }
            }
        }

        public void InitNum(int n)
        {
            // The starting number is the given value times NumMultiple, e.g. 4 × 2 = 8.
            Num = n * NumMultiple;
        }

        protected override void OnCollisionEnter2D(Collision2D collision)
        {
            base.OnCollisionEnter2D(collision);
            if (!wealthManager)
            {
                wealthManager = FindObjectOfType<WealthManager>();
            }
            Num -= wealthManager.CurrentBallPower;

            if (Num > 0)
            {
                return;
            }
            ElementManager.DespawnBlock(transform);
        }
    }
}
