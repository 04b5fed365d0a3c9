/*
 * Upgrade panel for four stats held in WealthManager: ball count, ball power, coin bonus and
 * offline award. OnInit binds each reactive value to its label, and the same callback refreshes
 * that stat's upgrade price, so labels and prices follow every published value. OnLevelUpClick
 * compares the player's coins with GetSpendCoin for the chosen stat, then raises the level and
 * deducts the cost, which re-renders the labels through those bindings.
 */
using Assets.Scripts.Tools;
using Assets.Scripts.UI.UiBoxes;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.UiBoxes
{
    public class BallChangeUiBox : UiBoxBase
    {
        WealthManager wealthManager;

        /// <summary>
        /// 升级消耗 公式：基数*1.06^lv*k*lv
        /// </summary>
        public const float SPEND_BASE = 3.5f;
        /// <summary>
        /// Growth factor applied per level below 100. From level 100 on, GetSpendCoin holds the
        /// exponent fixed within each band.
        /// </summary>
        public const float SPEDN_ADD_RATE = 1.06f;

        public Text coinText;
        public Text ballCountText;
        public Text ballPowerText;
        public Text coinAddText;
        public Text offlineAwardText;

        public Text ballCountUpSpend;
        public Text ballPowerUpSpend;
        public Text coinAddUpSpend;
        public Text offlneAwardUpSpend;

        public override void OnInit()
        {
            wealthManager = FindObjectOfType<WealthManager>();

            // Total coins use the compact format, so 25000 shows as "25K".
            wealthManager.Coin.SubscribeToText(coinText, ExtendTool.ToNstringCutPoint);
            wealthManager.CurrentBallCount.SubscribeToText
                (ballCountText, (int count) =>
                {
                    // The current ball count itself serves as the level for pricing the next ball.
                    ballCountUpSpend.text = GetSpendCoin(count).ToNstringCutPoint();
                    return $"初始弹球\n{count}个";
                });
            wealthManager.CurrentBallPowerLevel.SubscribeToText
                (ballPowerText, (int level) =>
                {
                    ballPowerUpSpend.text = GetSpendCoin(level).ToNstringCutPoint();
                    // P formats a fraction as a percentage, so a power of 1.5 shows as 150.00%,
                    // with culture-dependent spacing.
                    return $"弹球威力\n{wealthManager.CurrentBallPower:P}";
                });
            wealthManager.CurrentCoinAddLevel.SubscribeToText
                (coinAddText, (int lv) =>
                {
                    coinAddUpSpend.text = GetSpendCoin(lv).ToNstringCutPoint();
                    return $"金币加成\n{wealthManager.CurrentCoinAchieve:P}";
                });
            wealthManager.OfflineAwardLevel.SubscribeToText
                (offlineAwardText, (int lv) =>
                {
                    offlneAwardUpSpend.text = GetSpendCoin(lv).ToNstringCutPoint();
                    return $"离线收入\n{wealthManager.OfflineCoinAward:P}";
                });
        }


        /// <summary>
        /// 升级按钮 点击
        /// </summary>
        /// <param name="index">(1 增加弹球数 2 弹球威力 3 金币加成 4 离线延长时间)</param>
        public void OnLevelUpClick(int index)
        {
            // Each case repeats the same steps for one stat, and any other index does nothing.
            // When coins fall short, a TipUi box shows the message and nothing changes.
            switch (index)
            {
                case 1:
                    var ballCount = wealthManager.CurrentBallCount.Value;
                    var spendCoin = GetSpendCoin(ballCount);
                    if (wealthManager.Coin.Value < spendCoin)
                    {
                        var tipBox = (TipUiBox)PushBox(UiBoxType.TipUi);
                        tipBox.SetTip("金币不足,不能升级！");
                        return;
                    }
                    // The level is raised before the coins are deducted. Raising it fires the
                    // subscription in OnInit, which reprices the next upgrade for the new level.
                    wealthManager.CurrentBallCount.Value++;
                    wealthManager.Coin.Value -= spendCoin;
                    break;
                case 2:
                    ballCount = wealthManager.CurrentBallPowerLevel.Value;
                    spendCoin = GetSpendCoin(ballCount);
                    if (wealthManager.Coin.Value < spendCoin)
                    {
                        var tipBox = (TipUiBox)PushBox(UiBoxType.TipUi);
                        tipBox.SetTip("金币不足,不能升级！");
                        return;
                    }
                    wealthManager.CurrentBallPowerLevel.Value++;
                    wealthManager.Coin.Value -= spendCoin;
                    break;
                case 3:
                    ballCount = wealthManager.CurrentCoinAddLevel.Value;
                    spendCoin = GetSpendCoin(ballCount);
                    if (wealthManager.Coin.Value < spendCoin)
                    {
                        var tipBox = (TipUiBox)PushBox(UiBoxType.TipUi);
                        tipBox.SetTip("金币不足,不能升级！");
                        return;
                    }
                    wealthManager.CurrentCoinAddLevel.Value++;
                    wealthManager.Coin.Value -= spendCoin;
                    break;
                case 4:
                    ballCount = wealthManager.OfflineAwardLevel.Value;
                    spendCoin = GetSpendCoin(ballCount);
                    if (wealthManager.Coin.Value < spendCoin)
                    {
                        var tipBox = (TipUiBox)PushBox(UiBoxType.TipUi);
                        tipBox.SetTip("金币不足,不能升级！");
                        return;
                    }
                    wealthManager.OfflineAwardLevel.Value++;
                    wealthManager.Coin.Value -= spendCoin;
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Cost is lv × SPEND_BASE × 1.06^e, rounded up. Below level 100, e equals lv; for lv 10:
        /// 10 × 3.5 × 1.7908 ≈ 62.68 → 63. From 100 on, e is fixed per band (105, 110, 120, 130,
        /// 140, 150, 200), so cost grows only linearly within a band and jumps at each band start,
        /// e.g. from e = 99 at lv 99 to e = 105 at lv 100.
        /// </summary>
        private int GetSpendCoin(int lv)
        {
            float spendCoiFloat = 0;
            if (lv < 100)
            {
                spendCoiFloat = lv * SPEND_BASE * Mathf.Pow(SPEDN_ADD_RATE, lv);
            }
            else if (lv >= 100 && lv < 200)
            {
                spendCoiFloat = lv * SPEND_BASE * Mathf.Pow(SPEDN_ADD_RATE, 105);
            }
            else if (lv >= 200 && lv < 300)
            {
                spendCoiFloat = lv * SPEND_BASE * Mathf.Pow(SPEDN_ADD_RATE, 110);
            }
            else if (lv >= 300 && lv < 400)
            {
                spendCoiFloat = lv * SPEND_BASE * Mathf.Pow(SPEDN_ADD_RATE, 120);
            }
            else if (lv >= 400 && lv < 500)
            {
                spendCoiFloat = lv * SPEND_BASE * Mathf.Pow(SPEDN_ADD_RATE, 130);
            }
            else if (lv >= 500 && lv < 700)
            {
                spendCoiFloat = lv * SPEND_BASE * Mathf.Pow(SPEDN_ADD_RATE, 140);
            }
            else if (lv >= 700 && lv < 1000)
            {
                spendCoiFloat = lv * SPEND_BASE * Mathf.Pow(SPEDN_ADD_RATE, 150);
            }
            else if (lv >= 1000)
            {
                spendCoiFloat = lv * SPEND_BASE * Mathf.Pow(SPEDN_ADD_RATE, 200);
            }

            // Level 0 or below gives a zero or negative product. Such levels fall back to
            // FloorToInt(3.5) = 3, so the cheapest upgrade costs 3 coins.
            if (spendCoiFloat <= 0)
            {
                spendCoiFloat = Mathf.FloorToInt(SPEND_BASE);
            }

            return Mathf.CeilToInt(spendCoiFloat);
        }
    }

}
