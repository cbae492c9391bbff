/*
 * Stand-in for Unity's JNI wrappers and for the Java side they reach on the ZC board, which these
 * machines lack. Each Java class is played by a small C# class; calls are dispatched to its public
 * members by name, and an unknown class or member throws AndroidJavaException, as JNI would.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        private static readonly Dictionary<string, Type> Classes = new()
        {
            ["com.unity3d.player.UnityPlayer"] = typeof(UnityPlayer),
            ["com.zcapi"] = typeof(ZcApi)
        };
        private readonly Type type;
        private readonly object instance;

        public AndroidJavaObject(string className, params object[] args) : this(Find(className), null)
        {
            instance = Activator.CreateInstance(type, args.Select(Unwrap).ToArray());
        }

        private protected AndroidJavaObject(Type type, object instance) { this.type = type; this.instance = instance; }

        public void Call(string methodName, params object[] args) => Invoke(methodName, args);
        public T Call<T>(string methodName, params object[] args) => Wrap<T>(Invoke(methodName, args));
        public T GetStatic<T>(string fieldName)
        {
            var field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
            if (field == null) throw new AndroidJavaException("java.lang.NoSuchFieldError: " + fieldName);
            return Wrap<T>(field.GetValue(null));
        }

        /// <summary>
        /// Dispose releases nothing in this stub, unlike Unity, where it frees the global JNI
        /// reference to the Java object.
        /// </summary>
        public void Dispose() { }

        private object Invoke(string methodName, object[] args)
        {
            var method = type.GetMethod(methodName);
            // This stub finds a method by its name and argument count only, unlike Unity, which
            // looks it up by a JNI signature built from the arguments' types.
            if (method == null || method.GetParameters().Length != args.Length)
                throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
            try
            {
                return method.Invoke(method.IsStatic ? null : instance, args.Select(Unwrap).ToArray());
            }
            catch (TargetInvocationException exception) when (exception.InnerException is AndroidJavaException)
            {
                throw exception.InnerException;
            }
        }

        private protected static Type Find(string className) =>
            Classes.TryGetValue(className, out var type) ? type : throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        private static object Unwrap(object arg) => arg is AndroidJavaObject javaObject ? javaObject.instance : arg;
        private static T Wrap<T>(object value) => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)(value == null ? null : new AndroidJavaObject(value.GetType(), value)) : (T)value;
    }

    public sealed class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(Find(className), null) { }
    }

    internal sealed class UnityPlayer
    {
        public static readonly Activity currentActivity = new();
    }

    internal sealed class Activity
    {
        private readonly Context context = new();

        public Context getApplicationContext() => context;
    }

    internal sealed class Context
    {
    }

    /// <summary>
    /// The board's API: getContext first on each object; the pins are shared by every object.
    /// </summary>
    internal sealed class ZcApi
    {
        private static readonly ConcurrentDictionary<(char, int), int> Modes = new(), Levels = new();
        private bool ready;

        public void getContext(Context context) => ready = true;
        public void setMulSelGpio(char group, int number, int value) => Modes[Pin(group, number)] = value;
        public void writeGpio(char group, int number, int value) => Levels[Pin(group, number)] = value;
        public int readGpio(char group, int number) => Levels.TryGetValue(Pin(group, number), out var value) ? value : 0;
        public string getZckjID() => Property("ZC_DEVICE_ID");
        public string getBuildSerial() => Property("ZC_SERIAL");
        public string getBuildModel() => Property("ZC_MODEL");

        private (char, int) Pin(char group, int number) => ready ? (group, number) : throw NoContext();
        private string Property(string name) => ready ? Environment.GetEnvironmentVariable(name) ?? string.Empty : throw NoContext();
        private static Exception NoContext() => new AndroidJavaException("java.lang.IllegalStateException: getContext must be called first");
    }
}
