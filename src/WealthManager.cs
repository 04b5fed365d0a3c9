using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// The player's coins, upgrade levels, balls and challenges. Values are loaded from PlayerPrefs
    /// in Awake and written back on every change; the two dictionaries are written on quit.
    /// </summary>
    public class WealthManager : MonoBehaviour
    {
        /// <summary>
        /// 离线收益最多计算的分钟数
        /// </summary>
        public const int MAX_OFFLINE_MINUTES = 480;

        public const int CHALLENGE_COUNT = 6;

        const string OFFLINE_TIME_KEY = "OfflineTime";

        /// <summary>
        /// Progress a locked ball needs: score for circle12_1..3, broken blocks for circle12_4,
        /// circle12_5 and circle20_1, rounds played for circle16_2 and circle16_4.
        /// </summary>
        public static readonly Dictionary<string, int> BallUnlockTarget = new Dictionary<string, int>
        {
            { "circle12_1", 1000 },
            { "circle12_2", 3000 },
            { "circle12_3", 6000 },
            { "circle12_4", 100 },
            { "circle12_5", 500 },
            { "circle16_2", 5 },
            { "circle16_4", 20 },
            { "circle20_1", 2000 },
        };

        public ReactiveProperty<int> Coin { get; private set; }

        /// <summary>
        /// 本局获得的金币，不保存
        /// </summary>
        public ReactiveProperty<int> CurrentLevelCoin { get; } = new ReactiveProperty<int>();

        public ReactiveProperty<int> CurrentLevel { get; private set; }
        public ReactiveProperty<int> CurrentBallCount { get; private set; }
        public ReactiveProperty<int> CurrentBallPowerLevel { get; private set; }
        public ReactiveProperty<int> CurrentCoinAddLevel { get; private set; }
        public ReactiveProperty<int> OfflineAwardLevel { get; private set; }

        public float CurrentBallPower => 1 + 0.1f * CurrentBallPowerLevel.Value;
        public float CurrentCoinAchieve => 1 + 0.1f * CurrentCoinAddLevel.Value;

        /// <summary>
        /// Coins per minute away.
        /// </summary>
        public float OfflineCoinAward => 0.1f * OfflineAwardLevel.Value;

        /// <summary>
        /// 0 locked, 1 unlocked, 2 in use.
        /// </summary>
        public Dictionary<string, int> BallStateDictionary { get; } = new Dictionary<string, int>();

        /// <summary>
        /// Challenge key (1..6) to whether it was passed.
        /// </summary>
        public Dictionary<int, bool> ChallengeStateDictionary { get; } = new Dictionary<int, bool>();

        private void Awake()
        {
            Coin = Saved("Coin", 0);
            CurrentLevel = Saved("CurrentLevel", 1);
            CurrentBallCount = Saved("CurrentBallCount", 1);
            CurrentBallPowerLevel = Saved("CurrentBallPowerLevel", 0);
            CurrentCoinAddLevel = Saved("CurrentCoinAddLevel", 0);
            OfflineAwardLevel = Saved("OfflineAwardLevel", 0);

            BallStateDictionary["circle12"] = PlayerPrefs.GetInt("BallState_circle12", 2);
            foreach (var ball in BallUnlockTarget.Keys)
            {
                BallStateDictionary[ball] = PlayerPrefs.GetInt("BallState_" + ball, 0);
            }
            for (var i = 1; i <= CHALLENGE_COUNT; i++)
            {
                ChallengeStateDictionary[i] = PlayerPrefs.GetInt("Challenge_" + i) == 1;
            }

            PayOfflineAward();
        }

        private static ReactiveProperty<int> Saved(string key, int defaultValue)
        {
            var property = new ReactiveProperty<int>(PlayerPrefs.GetInt(key, defaultValue));
            property.Subscribe(value => PlayerPrefs.SetInt(key, value));
            return property;
        }

        /// <summary>
        /// Pays OfflineCoinAward for each minute since SetOfflineAward, at most 480, once.
        /// </summary>
        private void PayOfflineAward()
        {
            if (!PlayerPrefs.HasKey(OFFLINE_TIME_KEY)) return;
            var away = DateTime.UtcNow - new DateTime(long.Parse(PlayerPrefs.GetString(OFFLINE_TIME_KEY)), DateTimeKind.Utc);
            var minutes = Mathf.Clamp((float)away.TotalMinutes, 0, MAX_OFFLINE_MINUTES);
            Coin.Value += Mathf.FloorToInt(minutes * OfflineCoinAward);
            PlayerPrefs.DeleteKey(OFFLINE_TIME_KEY);
        }

        /// <summary>
        /// 记录离线时间
        /// </summary>
        public void SetOfflineAward()
        {
            PlayerPrefs.SetString(OFFLINE_TIME_KEY, DateTime.UtcNow.Ticks.ToString());
        }

        /// <summary>
        /// isAdd adds value to the stored progress; otherwise the progress becomes the larger of the
        /// two. A locked ball whose progress reaches its target is unlocked.
        /// </summary>
        public void SetBallUnlockProgress(string ballName, int value, bool isAdd)
        {
            var key = "BallProgress_" + ballName;
            var progress = PlayerPrefs.GetInt(key);
            progress = isAdd ? progress + value : Math.Max(progress, value);
            PlayerPrefs.SetInt(key, progress);
            if (BallStateDictionary[ballName] == 0 && progress >= BallUnlockTarget[ballName])
            {
                BallStateDictionary[ballName] = 1;
            }
        }

        private void OnApplicationQuit()
        {
            foreach (var ball in BallStateDictionary)
            {
                PlayerPrefs.SetInt("BallState_" + ball.Key, ball.Value);
            }
            foreach (var challenge in ChallengeStateDictionary)
            {
                PlayerPrefs.SetInt("Challenge_" + challenge.Key, challenge.Value ? 1 : 0);
            }
        }
    }
}
