/*
 * Pause menu. Opening it slides the content in and sets Time.timeScale to 0, and HideBox restores
 * it to 1 before deactivating, so every way out unpauses the game. Leaving and retrying both go
 * through an AskUi confirmation.
 */
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.UI.UiBoxes
{
    public class GameMenuUiBox : UiBoxBase
    {
        public RectTransform contentRect;

        AdManager adManager;

        public override void OnInit()
        {
            adManager = FindObjectOfType<AdManager>();
        }

        public override void ShowBox()
        {
            base.ShowBox();
            // From() animates from Y 0 to the current anchored position. SetUpdate(true) runs the
            // tween on unscaled time, so it still plays while the game is paused.
            contentRect.DOAnchorPosY(0, .5f).From().SetUpdate(true);
            Time.timeScale = 0;
        }

        public void OnReturnMainMenuClick()
        {
            var askBox = (AskUiBox)PushBox(UiBoxType.AskUi);
            System.Action sure = () =>
            {
                HideBox();
                HideBox(UiBoxType.GameUi);
                PushBox(UiBoxType.MainUi);
                adManager.ShowInstlAd();
            };
            // With a null cancel action, declining only closes the prompt and leaves the menu
            // open.
            askBox.SetSureTip("确定要离开游戏吗？", sure, null);
        }

        public void OnRetryButtonClick()
        {
            var askBox = (AskUiBox)PushBox(UiBoxType.AskUi);
            System.Action sure = () =>
            {
                HideBox();
                PushBox(UiBoxType.GameUi);
            };
            askBox.SetSureTip("确定要离开游戏吗？", sure, null);
        }

        public override void HideBox()
        {
            Time.timeScale = 1;
            base.HideBox();
        }
    }
}
