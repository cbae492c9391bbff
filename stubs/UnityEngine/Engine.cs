/*
 * Stand-in for the Unity engine, which these machines lack: the player's platform, the attribute
 * that marks the methods a player runs at load, and the error log.
 */
using System;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        Android,
        LinuxPlayer
    }

    public enum RuntimeInitializeLoadType
    {
        BeforeSceneLoad
    }

    public static class Application
    {
        /// <summary>
        /// Starts as the platform named by UNITY_PLATFORM, Android when that is unset or unknown.
        /// </summary>
        public static RuntimePlatform platform { get; set; } =
            Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), out RuntimePlatform named) ? named : RuntimePlatform.Android;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }

        public RuntimeInitializeLoadType loadType { get; }
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }
}
