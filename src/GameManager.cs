/*
 * Starts the analytics SDK with the key and channel for the platform on Android or iOS, and lets
 * the back button leave the app. On iOS, GoToComment calls a native _goComment function; on other
 * platforms it does nothing.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// 友盟的安卓key
    /// </summary>
    public string umengAndroidKey = "YOUR_UMENG_ANDROID_APP_KEY";

    /// <summary>
    /// 友盟的ios key
    /// </summary>
    public string umengIosKey = "YOUR_UMENG_IOS_APP_KEY";

    /// <summary>
    /// 安卓渠道
    /// </summary>
    public string umengAndroidChannel = "Android";

    private void Awake()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            Umeng.Analytics.StartWithAppKeyAndChannelId(umengAndroidKey, umengAndroidChannel);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Umeng.Analytics.StartWithAppKeyAndChannelId(umengIosKey, "App Store");
        }
        Input.backButtonLeavesApp = true;
    }

    /// <summary>
    /// "__Internal" binds to native code linked statically into the iOS build.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "_goComment")]
    static extern void _goComment();

    public void GoToComment()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            _goComment();
        }
    }
}
