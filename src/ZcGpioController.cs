/*
 * Maps the logical pins IO1 to IO4 onto the adapter's group 'O' pins 1 to 4. A write is allowed
 * only after a successful Output request, and a read only after a successful Input request. The
 * static Revisions counters are shared by all instances and are bumped whenever a pin's state
 * becomes unknown. Each instance records the counter value at its last successful mode request and
 * treats the mode as stale once the two differ. Every public method holds one static lock, so the
 * counters and the adapter calls stay consistent across instances.
 */
using System;

namespace Evtebex.DevicePlatform.ZC
{
    public sealed class ZcGpioController : IGpioController
    {
        /// <summary>
        /// Static so that all instances share one lock alongside the shared Revisions.
        /// </summary>
        private static readonly object Gate = new();
        private static readonly long[] Revisions = new long[4];
        private readonly IZcGpioAdapter adapter;
        /// <summary>
        /// Per-instance snapshot of Revisions taken when a mode request succeeds.
        /// </summary>
        private readonly long[] revisions = new long[4];
        /// <summary>
        /// Null means this instance knows no valid mode for the pin.
        /// </summary>
        private readonly GpioMode?[] modes = new GpioMode?[4];
        private bool disposed;

        public ZcGpioController() : this(new ZcGpioAdapter()) { }
        public ZcGpioController(IZcGpioAdapter adapter) { this.adapter = adapter ?? throw new ArgumentNullException(nameof(adapter)); }

        public bool SetMode(string pin, GpioMode mode, out string error)
        {
            lock (Gate)
            {
                if (!Validate(pin, out var index, out error)) return false;
                if (mode is not GpioMode.Input and not GpioMode.Output) { error = "Invalid GPIO mode."; return false; }
                // Invalidating first means a failed request leaves the pin with no mode. For
                // example, a counter at 3 becomes 4, and success stores 4, so another instance
                // still holding 3 now fails HasMode.
                Invalidate(index);
                // The pin number is one-based, so IO1 becomes pin 1.
                if (!adapter.SetMode('O', index + 1, (int)mode, out error))
                { if (string.IsNullOrWhiteSpace(error)) error = "GPIO mode request failed."; return false; }
                modes[index] = mode;
                revisions[index] = Revisions[index];
                error = null;
                return true;
            }
        }

        public bool Write(string pin, GpioLevel level, out string error)
        {
            lock (Gate)
            {
                if (!Validate(pin, out var index, out error)) return false;
                if (level is not GpioLevel.Low and not GpioLevel.High) { error = "Invalid GPIO level."; return false; }
                if (!HasMode(index, GpioMode.Output)) { error = "GPIO requires a successful Output request."; return false; }
                if (!adapter.Write('O', index + 1, (int)level, out error))
                { Invalidate(index); if (string.IsNullOrWhiteSpace(error)) error = "GPIO write failed."; return false; }
                error = null;
                return true;
            }
        }

        public bool TryRead(string pin, out GpioLevel level, out string error)
        {
            lock (Gate)
            {
                level = GpioLevel.Low;
                if (!Validate(pin, out var index, out error)) return false;
                if (!HasMode(index, GpioMode.Input)) { error = "GPIO requires a successful Input request."; return false; }
                if (!adapter.TryRead('O', index + 1, out var value, out error))
                { Invalidate(index); if (string.IsNullOrWhiteSpace(error)) error = "GPIO read failed."; return false; }
                // Only 0 and 1 map onto GpioLevel; any other value also clears the mode.
                if (value is not (0 or 1)) { Invalidate(index); error = "Invalid vendor GPIO level: " + value; return false; }
                level = (GpioLevel)value; error = null; return true;
            }
        }

        public bool Reinitialize(out string error)
        {
            lock (Gate)
            {
                if (disposed) { error = "GPIO controller is disposed."; return false; }
                // All pins are cleared before calling the adapter, so a new mode request is needed
                // even if reinitialization fails.
                for (var i = 0; i < 4; i++) Invalidate(i);
                if (!adapter.Reinitialize(out error)) { if (string.IsNullOrWhiteSpace(error)) error = "GPIO reinitialization failed."; return false; }
                error = null; return true;
            }
        }

        public void Dispose()
        {
            // The early return ensures the adapter is disposed only once; pins are cleared before
            // the flag is set.
            lock (Gate) { if (disposed) return; for (var i = 0; i < 4; i++) Invalidate(i); disposed = true; adapter.Dispose(); }
        }

        private bool Validate(string pin, out int index, out string error)
        {
            // Matching is exact and case-sensitive, so "io1" or " IO1" gives -1.
            index = pin switch { "IO1" => 0, "IO2" => 1, "IO3" => 2, "IO4" => 3, _ => -1 };
            // The disposed check takes precedence over pin validity.
            error = disposed ? "GPIO controller is disposed." : index < 0 ? "Unsupported logical GPIO pin; use IO1 through IO4 exactly." : null;
            return error == null;
        }
        /// <summary>
        /// Clears only this instance's mode; other instances see the change through the counter
        /// mismatch.
        /// </summary>
        private void Invalidate(int index) { Revisions[index]++; modes[index] = null; }
        private bool HasMode(int index, GpioMode mode) => modes[index] == mode && revisions[index] == Revisions[index];
    }
}
