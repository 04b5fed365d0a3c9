/*
 * In-game HUD. OnInit binds the GameController's and the managers' reactive values to the ball
 * count, coins, score, broken blocks, level and level progress, and swaps button sets as shooting
 * becomes possible or not. ShowBox plays a short start animation, invokes OnGameStart and resets
 * the round's coin count, while HideBox invokes OnGameQuit. Ad-backed buttons apply their rewards
 * only in the ad's success callback.
 */
using Assets.Scripts.Ball;
using Assets.Scripts.Audio;
using Assets.Scripts.MapElement;
using Assets.Scripts.Tools;
using Assets.Scripts.UI.UiBoxes;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.UiBoxes
{
    public class GameUiBox : UiBoxBase
    {
        MapElementManager elementManager;
        GameController gameController;
        WealthManager wealthManager;
        AudioManager audioManager;
        AdManager adManager;

        public SkeletonGraphic beginPlayTip;
        public RectTransform ballCountShow;
        public Text coinText;
        public Text scoreText;
        public Button addTempBallButton;

        public Text currenLevelText;
        public Text currentBreakBlockText;

        public Transform levelProgressTrs;

        [Tooltip("能射击时显示的按钮")]
        public GameObject canshotButtons;
        [Tooltip("不能射击时显示的按钮")]
        public GameObject cannotshotButtons;

        /// <summary>
        /// Hooks set elsewhere, invoked when the undo button is clicked, when the panel is shown
        /// and when it is hidden. Each one may be null.
        /// </summary>
        public System.Action OnReturnLastStep { get; set; }
        public System.Action OnGameStart { get; set; }
        public System.Action OnGameQuit { get; set; }

        System.Collections.IEnumerator showBegintip;

        public override void OnInit()
        {
            elementManager = FindObjectOfType<MapElementManager>();
            gameController = FindObjectOfType<GameController>();
            wealthManager = FindObjectOfType<WealthManager>();
            audioManager = FindObjectOfType<AudioManager>();
            adManager = FindObjectOfType<AdManager>();

            gameController.IsCanShoot.Subscribe((bool iscan) =>
            {
                // Runs each time shooting becomes possible and re-enables the temporary-ball
                // button, so the ad offer returns even after OnAddBallClick disabled it.
                addTempBallButton.interactable = iscan;
                ballCountShow.gameObject.SetActive(iscan);
                canshotButtons.SetActive(iscan);
                cannotshotButtons.SetActive(!iscan);
            });
            // The count label must be a child named Text under ballCountShow.
            var ballCount = ballCountShow.Find("Text").GetComponent<Text>();
            gameController.CanShotBallCount.SubscribeToText(ballCount, ExtendTool.ToNstringCutPoint);
            wealthManager.Coin.SubscribeToText(coinText, ExtendTool.ToNstringCutPoint);
            elementManager.CurrentLevelScore.SubscribeToText(scoreText, ExtendTool.ToNstringCutPoint);

            elementManager.CurrentLevelBreakBlock.SubscribeToText(currentBreakBlockText,
                (int count) =>
                {
                    return $"破坏:{count}";
                });
            wealthManager.CurrentLevel.SubscribeToText(currenLevelText,
                (int lv) =>
                {
                    return $"关卡:{lv}";
                });

            Slider progressSlider = levelProgressTrs.GetComponent<Slider>();
            Text sliderCurrentLvText = levelProgressTrs.Find("CurrentLv/Text").GetComponent<Text>();
            Text sliderNextLvText = levelProgressTrs.Find("NextLv/Text").GetComponent<Text>();

            elementManager.CurrentStep.Subscribe((int step) =>
            {
                // Progress is step modulo LEVEL_UP_INTERVAL divided by the interval, so the bar
                // restarts from 0 each time step reaches a multiple of the interval.
                progressSlider.value = (step % MapElementManager.LEVEL_UP_INTERVAL) / (float)MapElementManager.LEVEL_UP_INTERVAL;
            });
            wealthManager.CurrentLevel.Subscribe((int lv) =>
            {
                sliderCurrentLvText.text = lv.ToString();
                sliderNextLvText.text = (lv + 1).ToString();
            });
        }

        public void OnTakeBackAllBall()
        {
            gameController.TakeBackAllBall();
        }

        public override void ShowBox()
        {
            base.ShowBox();
            showBegintip = ShowBeginPlayTip();
            base.StopCoroutine(showBegintip);
            base.StartCoroutine(showBegintip);
            if (OnGameStart != null) OnGameStart();
            // Resetting here makes the round's coin count, which GameEndBox displays and can
            // double, start from 0 in every game.
            wealthManager.CurrentLevelCoin.Value = 0;

            //解锁弹球
            wealthManager.SetBallUnlockProgress("circle16_2", 1, true);
            wealthManager.SetBallUnlockProgress("circle16_4", 1, true);
        }

        public override void HideBox()
        {
            base.HideBox();
            if (OnGameQuit != null) OnGameQuit();
        }

        /// <summary>
        /// 开始提示
        /// </summary>
        private IEnumerator ShowBeginPlayTip()
        {
            audioManager.Play(AudioPlayType.BeginPlayTip, false);
            beginPlayTip.gameObject.SetActive(true);
            // Initialize(true) reinitializes the skeleton so the animation starts over each time.
            // WaitForSeconds uses scaled time, so the tip stays up while the game is paused.
            beginPlayTip.Initialize(true);
            yield return new WaitForSeconds(0.5f);
            beginPlayTip.gameObject.SetActive(false);
        }

        public void OnThunderClick()
        {
            System.Action sAction = () =>
            {
                elementManager.ThunderSubAllBlock();
            };
            // The thunder effect here, and the 15 temporary balls below, are granted only when the
            // ad reports success.
            adManager.ShowAd(null, sAction);
        }

        public void OnAddBallClick()
        {
            System.Action sAction = () =>
            {
                audioManager.Play(AudioPlayType.AddTempBall, false);
                // Disabling the button limits the offer until the next time shooting becomes
                // possible.
                gameController.AddTempBall(15);
                addTempBallButton.interactable = false;
            };
            adManager.ShowAd(null, sAction);
        }

        public void OnReturnLastStepClick()
        {
            if (OnReturnLastStep == null) return;
            OnReturnLastStep();
        }
    }
}
