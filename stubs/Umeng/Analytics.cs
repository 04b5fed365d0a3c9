// Stand-in for the Umeng analytics SDK (Umeng): sends nothing, only logs.
using UnityEngine;

namespace Umeng
{
    public static class Analytics
    {
        public static void StartWithAppKeyAndChannelId(string appKey, string channelId) =>
            Debug.Log("Analytics: start " + channelId);
    }
}
