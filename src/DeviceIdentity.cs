/*
 * The platform's device identity: the provider interface that a board implements, and the holder
 * of the registered provider for the game's scripts.
 */
namespace Evtebex.DevicePlatform
{
    public interface IDeviceIdentifierProvider
    {
        string GetDeviceId();
        string GetSn();
        string GetDeviceModel();
    }

    public static class DeviceIdentity
    {
        /// <summary>
        /// The registered provider, null until one registers.
        /// </summary>
        public static IDeviceIdentifierProvider Provider { get; private set; }

        public static void Register(IDeviceIdentifierProvider provider) => Provider = provider;
    }
}
