/*
 * The platform's GPIO surface: pin modes and levels, the controller interface that a board
 * implements, and the manager that holds the one registered controller for the game's scripts.
 */
using System;

namespace Evtebex.DevicePlatform
{
    public enum GpioMode
    {
        Input,
        Output
    }

    public enum GpioLevel
    {
        Low = 0,
        High = 1
    }

    /// <summary>
    /// Every member returns false on failure and puts a message in error; on success error is null.
    /// </summary>
    public interface IGpioController : IDisposable
    {
        bool SetMode(string pin, GpioMode mode, out string error);
        bool Write(string pin, GpioLevel level, out string error);
        bool TryRead(string pin, out GpioLevel level, out string error);
        bool Reinitialize(out string error);
    }

    public static class GpioManager
    {
        /// <summary>
        /// The current controller, null before any registration.
        /// </summary>
        public static IGpioController Controller { get; private set; }

        /// <summary>
        /// Replaces the current controller; the registrant owns and disposes its controllers.
        /// </summary>
        public static bool RegisterController(IGpioController controller, ref string error)
        {
            if (controller == null) { error = "GPIO controller is null."; return false; }
            Controller = controller;
            error = null;
            return true;
        }
    }
}
