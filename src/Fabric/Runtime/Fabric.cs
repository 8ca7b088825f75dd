/*
 * Starts Fabric through a platform Impl made once in the static constructor; its Initialize
 * returns comma-separated "Class.Method" names, and each is resolved by reflection and invoked on
 * a new instance of its class.
 */
using Fabric.Runtime.Internal;
using System;
using System.Reflection;
using UnityEngine;

namespace Fabric.Runtime
{
    public class Fabric
    {
        private static readonly Impl impl;

        static Fabric() => impl = Impl.Make();

        public static void Initialize()
        {
            var kitMethods = impl.Initialize();
            if (String.IsNullOrEmpty(kitMethods)) return;

            foreach (var kitMethod in kitMethods.Split(','))
            {
                Initialize(kitMethod);
            }
        }

        internal static void Initialize(string kitMethod)
        {
            // Splits at the last dot: "A.B.Kit.Init" gives class "A.B.Kit" and method "Init".
            var index = kitMethod.LastIndexOf('.');
            var className = kitMethod.Substring(0, index);
            var methodName = kitMethod.Substring(index + 1);

            var type = System.Type.GetType(className);
            if (null == type) return;

            var method = type.GetMethod(methodName,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (null == method) return;

            // ScriptableObject types go through ScriptableObject.CreateInstance, as Unity
            // requires; other types use their parameterless constructor.
            var instance = typeof(ScriptableObject).IsAssignableFrom(type)
                ? ScriptableObject.CreateInstance(type)
                : System.Activator.CreateInstance(type);

            if (null == instance) return;
            method.Invoke(instance, new object[0]);
        }
    }
}
