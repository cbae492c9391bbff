/*
 * Forwards GPIO requests to a vendor Java class through Unity's JNI wrappers and reports the
 * outcome as a bool plus an error message, rather than by throwing. Each call builds a fresh Java
 * object, hands it the application context, then invokes one named method. Reads return an int,
 * while mode and write calls return nothing. Once the adapter is disposed, or when the player is
 * not Android, every call fails without touching Java.
 */
using System;
using UnityEngine;

namespace Evtebex.DevicePlatform.ZC
{
    /// <summary>
    /// Every member returns false on failure and puts a message in error; on success error is null.
    /// </summary>
    public interface IZcGpioAdapter : IDisposable
    {
        bool SetMode(char group, int number, int value, out string error);
        bool Write(char group, int number, int value, out string error);
        bool TryRead(char group, int number, out int value, out string error);
        bool Reinitialize(out string error);
    }

    public sealed class ZcGpioAdapter : IZcGpioAdapter
    {
        private bool disposed;

        public bool SetMode(char group, int number, int value, out string error) => Invoke("setMulSelGpio", group, number, value, out _, out error);
        public bool Write(char group, int number, int value, out string error) => Invoke("writeGpio", group, number, value, out _, out error);
        /// <summary>
        /// The input argument is 0 here because Invoke ignores it for reads.
        /// </summary>
        public bool TryRead(char group, int number, out int value, out string error) => Invoke("readGpio", group, number, 0, out value, out error);

        public bool Reinitialize(out string error)
        {
            // No Java state is kept, so this only checks the flag and the platform; off Android
            // the platform message replaces the disposed message.
            error = disposed ? "GPIO adapter is disposed." : null;
            if (Application.platform == RuntimePlatform.Android)
                return error == null;
            error = "ZC GPIO requires an Android player.";
            return false;
        }

        /// <summary>
        /// Only sets the flag, because no Java references outlive a single call.
        /// </summary>
        public void Dispose() => disposed = true;

        private bool Invoke(string method, char group, int number, int input, out int output, out string error)
        {
            output = 0;
            error = null;
            if (disposed)
            {
                error = "GPIO adapter is disposed.";
                return false;
            }
            if (Application.platform == RuntimePlatform.Android)
            {
                try
                {
                    // The using declarations release every JNI reference when the try block exits,
                    // including when an exception is thrown.
                    using var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    using var activity = player.GetStatic<AndroidJavaObject>("currentActivity");
                    if (activity == null) { error = "Unity currentActivity is unavailable."; return false; }
                    using var context = activity.Call<AndroidJavaObject>("getApplicationContext");
                    using var api = new AndroidJavaObject("com.zcapi");
                    // The api object is new on every call, so it receives the context each time
                    // before any GPIO method runs.
                    api.Call("getContext", context);
                    // readGpio takes only the group and the number; the other two methods also
                    // take the input value.
                    if (method == "readGpio") output = api.Call<int>(method, group, number);
                    else api.Call(method, group, number, input);
                    return true;
                }
                catch (AndroidJavaException exception)
                {
                    error = "ZC GPIO Java/JNI failure: " + exception.Message;
                    return false;
                }
            }
            error = "ZC GPIO requires an Android player.";
            return false;
        }
    }
}
