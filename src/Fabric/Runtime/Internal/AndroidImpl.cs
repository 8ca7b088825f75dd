/*
 * Android start-up: calls the static Java method JNI_InitializeFabric on FabricInitializer and
 * returns its string.
 */
using UnityEngine;

namespace Fabric.Runtime.Internal
{
    internal class AndroidImpl : Impl
    {
        private static readonly AndroidJavaClass FabricInitializer =
            new AndroidJavaClass("io.fabric.unity.android.FabricInitializer");

        public override string Initialize() => FabricInitializer.CallStatic<string>("JNI_InitializeFabric");
    }
}
