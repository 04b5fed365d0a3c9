/*
 * Challenge picker. ShowBox marks the challenges already finished. OnChallengeClick starts a game
 * and watches either the round score or the broken-block count until it passes the target. On
 * success it opens an AskUi prompt offering a return to this box and records the challenge as
 * complete in WealthManager. Only one challenge is watched at a time, because starting another
 * disposes the previous subscription.
 */
using Assets.Scripts.MapElement;
using Assets.Scripts.UI.UiBoxes;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.UiBoxes
{
    public class ChallengeSelectBox : UiBoxBase
    {
        public Transform itemRoot;

        WealthManager wealthManager;
        MapElementManager mapElementManager;
        IDisposable subscribe;

        public override void OnInit()
        {
            wealthManager = FindObjectOfType<WealthManager>();
            mapElementManager = FindObjectOfType<MapElementManager>();
        }

        public override void ShowBox()
        {
            base.ShowBox();
            // Child i maps to challenge key i + 1. Each child needs an Image/CompleteLogo object,
            // otherwise Find returns null and .gameObject throws.
            for (int i = 0; i < itemRoot.childCount; i++)
            {
                var trs = itemRoot.GetChild(i);
                var completeLogo = trs.Find("Image/CompleteLogo").gameObject;
                var index = i + 1;
                var isComplete = wealthManager.ChallengeStateDictionary[index];
                completeLogo.SetActive(isComplete);
            }
        }

        /// <summary>
        /// 目标挑战点击
        /// </summary>
        /// <param name="targetStr">目标字符串</param>
        public void OnChallengeClick(string targetStr)
        {
            // targetStr has the form index_score_block. "3_500_0" gives challenge 3 with a
            // 500-point target; a score target of 0 or less switches to the block target instead.
            // Fewer than three parts, or non-numeric parts, throw.
            string[] targetInfo = targetStr.Split('_');
            var index = Convert.ToInt32(targetInfo[0]);
            var targetScore = Convert.ToInt32(targetInfo[1]);
            var targetBlock = Convert.ToInt32(targetInfo[2]);
            HideBox();
            HideBox(UiBoxType.MainUi);
            PushBox(UiBoxType.GameUi);
            if (subscribe != null) subscribe.Dispose();
            // Captured by the callback so the prompt opens only once per click, since the
            // subscription stays active after success.
            bool isAskPush = false;
            if (targetScore > 0)
            {
                subscribe = mapElementManager.CurrentLevelScore.Subscribe((int score) =>
                {
                    // The value must exceed the target: with a target of 500, a score of 500 does
                    // not pass, but 501 does.
                    if (score > targetScore && !isAskPush)
                    {
                        isAskPush = true;
                        var askBox = (AskUiBox)PushBox(UiBoxType.AskUi);
                        Action sure = () =>
                        {
                            PushBox(UiBoxType.MainUi);
                            HideBox(UiBoxType.GameUi);
                            // Reopening this box reruns ShowBox, so the logos refresh and now
                            // include the challenge just completed.
                            ShowBox();
                        };
                        Action cancle = () => { PushBox(UiBoxType.GameUi); };
                        askBox.SetSureTip($"您成功通过了{targetScore}分的挑战", sure, cancle);
                        // Completion is recorded as soon as the prompt opens, whichever button the
                        // player then chooses.
                        wealthManager.ChallengeStateDictionary[index] = true;
                    }
                });
            }
            else
            {
                subscribe = mapElementManager.CurrentLevelBreakBlock.Subscribe((int block) =>
                {
                    if (block > targetBlock && !isAskPush)
                    {
                        isAskPush = true;
                        var askBox = (AskUiBox)PushBox(UiBoxType.AskUi);
                        Action sure = () =>
                        {
                            PushBox(UiBoxType.MainUi);
                            HideBox(UiBoxType.GameUi);
                            ShowBox();
                        };
                        Action cancle = () => { PushBox(UiBoxType.GameUi); };
                        askBox.SetSureTip($"您成功通过了破坏{targetBlock}块的挑战", sure, cancle);
                        wealthManager.ChallengeStateDictionary[index] = true;
                    }
                });
            }
        }
    }
}
