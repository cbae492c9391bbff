/*
 * Before the first scene loads, creates a controller and registers it with GpioManager. On success
 * it keeps the controller, disposing any previous one; on failure it disposes the new controller
 * and logs the error.
 */
using UnityEngine;

namespace Evtebex.DevicePlatform.ZC
{
    public static class ZcGpioRegistration
    {
        private static ZcGpioController owned;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Register()
        {
            var controller = new ZcGpioController();
            string error = null;
            if (GpioManager.RegisterController(controller, ref error)) { owned?.Dispose(); owned = controller; return; }
            controller.Dispose();
            Debug.LogError("[ZC GPIO] Registration failed: " + error);
        }
    }
}
