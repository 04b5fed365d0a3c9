// Stand-in for the ad service (Assets.Scripts.AdManager): shows no ad; a video counts as watched.
using System;
using UnityEngine;

namespace Assets.Scripts
{
    public class AdManager : MonoBehaviour
    {
        public void ShowAd(string adId, Action success, Action fail = null)
        {
            Debug.Log("Ad: video watched");
            success?.Invoke();
        }

        public void ShowInstlAd() => Debug.Log("Ad: interstitial");
    }
}
