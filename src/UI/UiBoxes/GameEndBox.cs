/*
 * End-of-round panel that shows the round's score and coins. Its buttons retry, go back to the
 * main menu, or play an ad to double the round's coins. Opening it plays the cleared sound, calls
 * SetOfflineAward and re-enables the video button.
 */
using Assets.Scripts.Audio;
using Assets.Scripts.MapElement;
using Assets.Scripts.Tools;
using Assets.Scripts.UI.UiBoxes;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.UiBoxes
{
    public class GameEndBox : UiBoxBase
    {
        public Button videoButton;
        public Text diamondText;
        public Text scoreText;

        MapElementManager mapElementManager;
        WealthManager wealthManager;
        AudioManager audioManager;
        AdManager adManager;

        public override void OnInit()
        {
            mapElementManager = FindObjectOfType<MapElementManager>();
            wealthManager = FindObjectOfType<WealthManager>();
            audioManager = FindObjectOfType<AudioManager>();
            adManager = FindObjectOfType<AdManager>();
            mapElementManager.CurrentLevelScore.SubscribeToText(scoreText,
                (int score) =>
                {
                    return score.ToString();
                });
            wealthManager.CurrentLevelCoin.SubscribeToText(diamondText,
                (int count) =>
                {
                    return "本局金币:" + count;
                });
        }

        public void OnRetrtyButtonClick()
        {
            HideBox();
            PushBox(UiBoxType.GameUi);
            // Both retry and return show an interstitial ad after switching boxes.
            adManager.ShowInstlAd();
        }

        public void OnReturnMainMenuClick()
        {
            HideBox();
            PushBox(UiBoxType.MainUi);
            HideBox(UiBoxType.GameUi);
            adManager.ShowInstlAd();
        }

        /// <summary>
        /// 双倍奖励点击事件
        /// </summary>
        public void OnDoubleDiamondVideoClick()
        {
            System.Action sAction = () =>
            {
                // Runs only on ad success. A round that earned 40 coins then shows 80, and the
                // total grows by a further 40, so the round display and the total stay consistent.
                var incresmentCount = wealthManager.CurrentLevelCoin.Value;
                wealthManager.CurrentLevelCoin.Value += incresmentCount;
                wealthManager.Coin.Value += incresmentCount;
                videoButton.interactable = false;
            };
            // The button is disabled on both success and failure, so the reward can be tried once
            // each time this box is shown; ShowBox turns it back on.
            System.Action fAction = () =>
            {
                videoButton.interactable = false;
            };
            adManager.ShowAd(null, sAction, fAction);
        }

        public override void ShowBox()
        {
            base.ShowBox();
            audioManager.Play(AudioPlayType.ClearedUi, false);
            wealthManager.SetOfflineAward();
            videoButton.interactable = true;
        }
    }
}
