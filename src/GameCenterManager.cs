/*
 * Holds entry points for leaderboard scores, achievement progress and showing the boards. Of its
 * methods, only the two report handlers have bodies, and each writes its success flag to the Unity
 * log.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class GameCenterManager : MonoBehaviour
    {
        void Start()
        {
        }

        void HandleAuthenticated(bool success)
        {
        }

        /// <summary>
        /// 设置排行榜成绩
        /// </summary>
        public void SetScore(string id, long score)
        {
        }

        /// <summary>
        /// 设置成就榜成绩
        /// </summary>
        /// <param name="id"></param>
        /// <param name="progress"></param>
        public void SetAchieveProgress(string id, double progress)
        {
        }

        /// <summary>
        /// 显示排行榜
        /// </summary>
        public void ShowRankBoard()
        {
        }

        /// <summary>
        /// 显示成就榜
        /// </summary>
        public void ShowAchieveBoard()
        {
        }

        void HandleProgressReported(bool success)
        {
            Debug.Log("*** HandleProgressReported: success = " + success);
        }

        void HandleScoreReported(bool success)
        {
            Debug.Log("*** HandleScoreReported: success = " + success);
        }
    }
}
