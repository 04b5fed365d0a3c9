/*
 * A floating score label. Each time it is enabled, it rises 0.5 units over 1 s, pulses its x and y
 * scale and fades its text. It then returns itself to the MapElement pool, with the colour reset
 * to white so the next use starts visible.
 */
using DG.Tweening;
using PathologicalGames;
using UnityEngine;

namespace Assets.Scripts.MapElement
{
    public class BlockScoreTip : MonoBehaviour
    {
        private SpawnPool scoreTipPool;
        private TextMesh textMesh;

        private void OnEnable()
        {
            if (!scoreTipPool)
            {
                scoreTipPool = PoolManager.Pools["MapElement"];
            }
            if (!textMesh)
            {
                textMesh = GetComponent<TextMesh>();
            }
            transform.DOMoveY(0.5f, 1).SetRelative();
            var xPulseAndFade = DOTween.Sequence();
            var yPulse = DOTween.Sequence();
            xPulseAndFade.Append(transform.DOScaleX(1.3f, 0.2f));
            xPulseAndFade.Append(transform.DOScaleX(1f, 0.2f));
            yPulse.Append(transform.DOScaleY(1.2f, 0.2f));
            yPulse.Append(transform.DOScaleY(1f, 0.2f));
            xPulseAndFade.Append(DOTween.ToAlpha(()=>textMesh.color, x => textMesh.color = x, 0, 0.6f));

            xPulseAndFade.Play();
            // The y pulse starts 0.2 s after the x pulse. The x sequence runs 0.2 + 0.2 s of pulse
            // plus a 0.6 s fade, 1 s in all, matching the rise.
            yPulse.SetDelay(0.2f).Play();
            xPulseAndFade.OnComplete(() =>
            {
                textMesh.color = Color.white;
                scoreTipPool.Despawn(transform);
            });
        }

        /// <summary>
        /// 设置得分
        /// </summary>
        /// <param name="score"></param>
        public void SetScore(int score)
        {
            // Depends on textMesh, which is fetched in OnEnable.
            textMesh.text = score.ToString();
        }
    }
}
