/*
 * Guide panel that pauses the game while open. It uses the same pattern as the pause menu: a
 * slide-in, timeScale 0 on show, and timeScale 1 restored before hiding.
 */
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.UI.UiBoxes
{
    public class GuideUiBox : UiBoxBase
    {
        public RectTransform contentRect;

        public override void ShowBox()
        {
            base.ShowBox();
            contentRect.DOAnchorPosY(0, .5f).From().SetUpdate(true);
            Time.timeScale = 0;
        }

        public override void HideBox()
        {
            Time.timeScale = 1;
            base.HideBox();
        }
    }
}
