// Stand-in for Unity's Android Java bridge (UnityEngine.AndroidJavaClass/AndroidJavaObject): there is no
// Java VM, so each call is printed and recorded in AndroidJavaObject.Calls. The image picker plugin's
// class answers as the plugin does, by SendMessage to the "Unimgpicker" object: with the image file that
// GALLERY_IMAGE names (copied to the output file name), or with a failure when the setting is unset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public static readonly List<string> Calls = new List<string>();
        protected readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            Record("new " + className, args);
        }

        protected static void Record(string call, object[] args)
        {
            var line = call + "(" + string.Join(", ", (args ?? new object[0]).Select(a => a?.ToString() ?? "null")) + ")";
            Calls.Add(line);
            Debug.Log("Android: " + line);
        }

        public void Call(string methodName, params object[] args) => Record(className + "." + methodName, args);

        public T Call<T>(string methodName, params object[] args)
        {
            Record(className + "." + methodName, args);
            return Result<T>(className + "." + methodName);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Record(className + "::" + methodName, args);
            if (className == "com.kakeragames.unimgpicker.Picker" && methodName == "show") AnswerPicker((string)args[1]);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Record(className + "::" + methodName, args);
            return Result<T>(className + "." + methodName);
        }

        public T GetStatic<T>(string fieldName) => Result<T>(className + "." + fieldName);

        private static T Result<T>(string name)
        {
            if (typeof(T) == typeof(string)) return (T)(object)name;
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)(object)new AndroidJavaObject(name);
            return default(T);
        }

        private static void AnswerPicker(string outputFileName)
        {
            var source = Environment.GetEnvironmentVariable("GALLERY_IMAGE");
            EngineLoop.Post(() =>
            {
                var receiver = GameObject.Find("Unimgpicker");
                if (receiver == null) return;
                if (string.IsNullOrEmpty(source) || !File.Exists(source))
                {
                    receiver.SendMessage("OnFailure", "Failed to pick the image");
                    return;
                }
                var target = Path.Combine(Application.persistentDataPath, outputFileName);
                File.Copy(source, target, true);
                receiver.SendMessage("OnComplete", target);
            });
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
