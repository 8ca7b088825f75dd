namespace Fabric.Runtime.Internal
{
    internal class Impl
    {
        protected const string Name = "Fabric";

        public static Impl Make()
        {
#if UNITY_ANDROID
            return new AndroidImpl();
#else
            return new Impl();
#endif
        }

        public virtual string Initialize()
        {
            global::Fabric.Internal.Runtime.Utils.Log(Name, "Method Initialize () is unimplemented on this platform");

            return "";
        }
    }
}
