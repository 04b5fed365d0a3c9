using Assets.Scripts.Audio;
using Assets.Scripts.Ball;
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.MapElement
{
    /// <summary>
    /// Unlike Block, a hit plays a pitch-varied collision sound. At zero or below, the block goes
    /// through the bomb despawn path with its BombType and Index.
    /// </summary>
    public class BombBlock : Block
    {
        public BombType BombType;

        /// <summary>
        /// Empty override, so no outline is loaded for this block.
        /// </summary>
        protected override void LoadOutline()
        {
        }
        protected override void OnCollisionEnter2D(Collision2D collision)
        {
            AudioManager.Play(AudioPlayType.ElementCollision,true);
            if (!wealthManager)
            {
                wealthManager = FindObjectOfType<WealthManager>();
            }
            Num -= wealthManager.CurrentBallPower;

            if (Num > 0)
            {
                return;
            }
            ElementManager.DespawnBomb(transform, BombType, Index);
        }
    }
}
