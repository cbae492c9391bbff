/*
 * Plays the Unity player's part: runs the plug-in's BeforeSceneLoad methods, then reads commands
 * from standard input, one a line, and prints one line for each, as a game's script would see it.
 */
using System;
using System.Linq;
using System.Reflection;
using Evtebex.DevicePlatform.ZC;
using UnityEngine;

namespace Evtebex.DevicePlatform.Example
{
    public static class Program
    {
        private const string Usage = "usage: id | mode PIN Input|Output | write PIN Low|High | read PIN | reinit | dispose";

        public static void Main()
        {
            RunBeforeSceneLoadMethods();
            string line;
            while ((line = Console.ReadLine()) != null)
                Console.WriteLine(Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
        }

        private static string Run(string[] words)
        {
            var controller = GpioManager.Controller;
            var provider = DeviceIdentity.Provider;
            string error;
            switch (words)
            {
                case ["id"]:
                    return provider == null
                        ? "No device identifier provider is registered."
                        : $"device id: {provider.GetDeviceId()}, serial: {provider.GetSn()}, model: {provider.GetDeviceModel()}";
                case ["mode", var pin, var word] when TryParse(word, out GpioMode mode):
                    return controller.SetMode(pin, mode, out error) ? "ok" : error;
                case ["write", var pin, var word] when TryParse(word, out GpioLevel level):
                    return controller.Write(pin, level, out error) ? "ok" : error;
                case ["read", var pin]:
                    return controller.TryRead(pin, out var read, out error) ? read.ToString() : error;
                case ["reinit"]:
                    return controller.Reinitialize(out error) ? "ok" : error;
                case ["dispose"]:
                    controller.Dispose();
                    return "ok";
                default:
                    return Usage;
            }
        }

        /// <summary>
        /// Runs every static BeforeSceneLoad method of the plug-in, as the Unity player does at start.
        /// </summary>
        public static void RunBeforeSceneLoadMethods()
        {
            var methods = typeof(ZcGpioRegistration).Assembly.GetTypes()
                .SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
            foreach (var method in methods)
            {
                if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)
                    method.Invoke(null, null);
            }
        }

        /// <summary>
        /// Takes only the enum's own names, so numbers and other spellings give the usage line.
        /// </summary>
        private static bool TryParse<T>(string word, out T value) where T : struct, Enum =>
            Enum.TryParse(word, out value) && Enum.IsDefined(typeof(T), word);
    }
}
