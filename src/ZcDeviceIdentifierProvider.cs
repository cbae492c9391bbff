/*
 * On an Android player, registers this provider before the first scene loads. Each getter builds a
 * fresh vendor Java object, hands it the application context, and returns the result of one named
 * string method. Off Android, every getter returns an empty string.
 */
using UnityEngine;

namespace Evtebex.DevicePlatform.ZC
{
    public sealed class ZcDeviceIdentifierProvider : IDeviceIdentifierProvider
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            if (Application.platform != RuntimePlatform.Android)
                return;

            // Registration is skipped entirely off Android, so DeviceIdentity never receives this
            // provider there.
            DeviceIdentity.Register(new ZcDeviceIdentifierProvider());
        }

        public string GetDeviceId() => CallStringMethod("getZckjID");
        public string GetSn() => CallStringMethod("getBuildSerial");
        public string GetDeviceModel() => CallStringMethod("getBuildModel");

        private static string CallStringMethod(string methodName)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                using var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                using var activity = player.GetStatic<AndroidJavaObject>("currentActivity");
                using var context = activity.Call<AndroidJavaObject>("getApplicationContext");
                using var api = new AndroidJavaObject("com.zcapi");
                // The context must be set on the fresh object before the string method is called.
                api.Call("getContext", context);

                return api.Call<string>(methodName);
            }

            // Returns an empty string rather than null off Android, so callers can use the value
            // without a null check.
            return string.Empty;
        }
    }
}
