/*
 * Tests the plug-in as Unity joins it: its BeforeSceneLoad methods run as the example starts
 * them, then the registered controller and provider on the board stand-in. The controller's rules
 * use a fake adapter. Tests run one at a time, because the plug-in's state is static.
 */
using System;
using Evtebex.DevicePlatform;
using Evtebex.DevicePlatform.Example;
using Evtebex.DevicePlatform.ZC;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evtebex.DevicePlatform.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Every test expects a disposed controller to fail with this message, whichever member is
        /// called.
        /// </summary>
        private const string Disposed = "GPIO controller is disposed.";
        /// <summary>
        /// These are the only pin names the tests expect to be accepted; IO5, one past the last, is
        /// checked to fail.
        /// </summary>
        private static readonly string[] Pins = { "IO1", "IO2", "IO3", "IO4" };

        /// <summary>
        /// Sets the player's platform, then runs every BeforeSceneLoad method of the plug-in.
        /// </summary>
        private static IGpioController Load(RuntimePlatform platform)
        {
            // The platform is set before each load because an earlier test may have left it as
            // LinuxPlayer, and the stub's starting value comes from UNITY_PLATFORM.
            Application.platform = platform;
            Program.RunBeforeSceneLoadMethods();
            return GpioManager.Controller;
        }

        [Fact]
        public void LoadRegistersControllerAndDisposesTheEarlierOne()
        {
            var first = Load(RuntimePlatform.Android);
            Assert.IsType<ZcGpioController>(first);
            var second = Load(RuntimePlatform.Android);
            Assert.NotSame(first, second);
            // The second load registered a new controller, and the first one now fails as
            // disposed.
            Assert.False(first.SetMode("IO1", GpioMode.Output, out var error));
            Assert.Equal(Disposed, error);
            Assert.True(second.SetMode("IO1", GpioMode.Output, out _));

            // The error is reset first, so NotNull proves that RegisterController set it through
            // the ref parameter.
            error = null;
            Assert.False(GpioManager.RegisterController(null, ref error));
            Assert.NotNull(error);
            // A rejected null registration leaves the current controller in place.
            Assert.Same(second, GpioManager.Controller);
        }

        [Fact]
        public void PinsWriteAndReadOnlyAfterTheirModes()
        {
            var controller = Load(RuntimePlatform.Android);
            foreach (var pin in Pins)
            {
                Assert.True(controller.SetMode(pin, GpioMode.Output, out var error), error);
                Assert.True(controller.Write(pin, GpioLevel.High, out error), error);
                // Writing in Output mode does not allow a read; only an Input request does.
                Assert.False(controller.TryRead(pin, out _, out error));
                Assert.Equal("GPIO requires a successful Input request.", error);
                Assert.True(controller.SetMode(pin, GpioMode.Input, out error), error);
                Assert.True(controller.TryRead(pin, out var level, out error), error);
                Assert.Equal(GpioLevel.High, level);
                Assert.False(controller.Write(pin, GpioLevel.Low, out error));
                Assert.Equal("GPIO requires a successful Output request.", error);
            }
            Assert.False(controller.SetMode("IO5", GpioMode.Output, out var pinError));
            Assert.Equal("Unsupported logical GPIO pin; use IO1 through IO4 exactly.", pinError);
        }

        [Fact]
        public void ReinitializeClearsEveryModeAndNeedsAndroid()
        {
            var controller = Load(RuntimePlatform.Android);
            foreach (var pin in Pins) Assert.True(controller.SetMode(pin, GpioMode.Output, out _));
            Assert.True(controller.Reinitialize(out var error), error);
            // Each pin was in Output mode before Reinitialize, so these failing writes show that
            // every mode was cleared.
            foreach (var pin in Pins) Assert.False(controller.Write(pin, GpioLevel.High, out _));

            // The platform changes after the controller was built, so this failure shows that
            // Reinitialize checks the platform each time it is called.
            Application.platform = RuntimePlatform.LinuxPlayer;
            Assert.False(controller.Reinitialize(out error));
            Assert.Equal("ZC GPIO requires an Android player.", error);
        }

        [Fact]
        public void DisposeEndsTheControllerAndDisposesItsAdapterOnce()
        {
            var controller = Load(RuntimePlatform.Android);
            controller.Dispose();
            Assert.False(controller.SetMode("IO1", GpioMode.Output, out var error));
            Assert.Equal(Disposed, error);
            Assert.False(controller.Reinitialize(out error));
            Assert.Equal(Disposed, error);

            var adapter = new FakeAdapter();
            var owned = new ZcGpioController(adapter);
            owned.Dispose();
            // A second Dispose call must not reach the adapter again; Disposals counts the calls
            // that reach it.
            owned.Dispose();
            Assert.Equal(1, adapter.Disposals);
        }

        [Fact]
        public void IdentityComesFromTheBoardOnAndroidOnly()
        {
            Environment.SetEnvironmentVariable("ZC_DEVICE_ID", "device-7");
            Environment.SetEnvironmentVariable("ZC_SERIAL", "serial-7");
            Environment.SetEnvironmentVariable("ZC_MODEL", "model-7");
            // The provider is cleared first, so the type check proves that this load registered
            // it.
            DeviceIdentity.Register(null);
            Load(RuntimePlatform.Android);
            var provider = DeviceIdentity.Provider;
            Assert.IsType<ZcDeviceIdentifierProvider>(provider);
            Assert.Equal("device-7", provider.GetDeviceId());
            Assert.Equal("serial-7", provider.GetSn());
            Assert.Equal("model-7", provider.GetDeviceModel());

            DeviceIdentity.Register(null);
            Load(RuntimePlatform.LinuxPlayer);
            Assert.Null(DeviceIdentity.Provider);
            // The variables are still set, so these empty strings come from the platform change,
            // not from the board's values.
            Assert.Equal(string.Empty, provider.GetDeviceId());
            Assert.Equal(string.Empty, provider.GetSn());
            Assert.Equal(string.Empty, provider.GetDeviceModel());
        }

        [Fact]
        public void ModeRequestOnOneInstanceMakesTheOthersStale()
        {
            // These controllers are built directly rather than through Load, so the platform is
            // set here instead of being left over from an earlier test.
            Application.platform = RuntimePlatform.Android;
            using var first = new ZcGpioController();
            using var second = new ZcGpioController();
            Assert.True(first.SetMode("IO2", GpioMode.Output, out _));
            Assert.True(second.SetMode("IO2", GpioMode.Output, out _));
            Assert.False(first.Write("IO2", GpioLevel.High, out var error));
            Assert.Equal("GPIO requires a successful Output request.", error);
            Assert.True(second.Write("IO2", GpioLevel.High, out error), error);
        }

        [Fact]
        public void VendorLevelOtherThanZeroOrOneFailsAndClearsTheMode()
        {
            // The value 2 is neither Low (0) nor High (1), so the controller cannot map it to a
            // GpioLevel.
            var adapter = new FakeAdapter { Value = 2 };
            using var controller = new ZcGpioController(adapter);
            Assert.True(controller.SetMode("IO1", GpioMode.Input, out _));
            Assert.False(controller.TryRead("IO1", out _, out var error));
            Assert.Equal("Invalid vendor GPIO level: 2", error);
            adapter.Value = 1;
            // The adapter now returns a valid 1, but the read still fails because the invalid read
            // cleared IO1's Input mode.
            Assert.False(controller.TryRead("IO1", out _, out error));
            Assert.Equal("GPIO requires a successful Input request.", error);
        }

        [Fact]
        public void AdapterFailureWithBlankErrorGetsTheDefaultMessage()
        {
            var adapter = new FakeAdapter();
            using var controller = new ZcGpioController(adapter);
            // Modes are set before the failures start, so the later Write and TryRead reach the
            // adapter instead of failing the mode check.
            Assert.True(controller.SetMode("IO1", GpioMode.Output, out _));
            Assert.True(controller.SetMode("IO2", GpioMode.Input, out _));
            adapter.Fails = true;
            Assert.False(controller.Write("IO1", GpioLevel.High, out var error));
            Assert.Equal("GPIO write failed.", error);
            Assert.False(controller.TryRead("IO2", out _, out error));
            Assert.Equal("GPIO read failed.", error);
            Assert.False(controller.SetMode("IO3", GpioMode.Output, out error));
            Assert.Equal("GPIO mode request failed.", error);
            Assert.False(controller.Reinitialize(out error));
            Assert.Equal("GPIO reinitialization failed.", error);
        }

        private sealed class FakeAdapter : IZcGpioAdapter
        {
            /// <summary>
            /// Every TryRead returns this value, whatever pin it is given.
            /// </summary>
            public int Value;
            public bool Fails;
            public int Disposals;

            public bool SetMode(char group, int number, int value, out string error) => Result(out error);
            public bool Write(char group, int number, int value, out string error) => Result(out error);
            public bool TryRead(char group, int number, out int value, out string error) { value = Value; return Result(out error); }
            public bool Reinitialize(out string error) => Result(out error);
            public void Dispose() => Disposals++;

            private bool Result(out string error)
            {
                // A whitespace-only error, not null, is used on failure, so the tests show the
                // controller replacing a blank message with its own default for each operation.
                error = Fails ? " " : null;
                return !Fails;
            }
        }
    }
}
