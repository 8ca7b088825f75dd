/*
 * Opens the native Android image picker by calling the static show method of a Java class through
 * Unity's JNI bridge, then disposes the class handle.
 */
using UnityEngine;

namespace Kakera
{
    class PickerAndroid : IPicker
    {
        static readonly string PickerClass = "com.kakeragames.unimgpicker.Picker";

		public void Show(string title, string outputFileName, int maxSize)
        {
            using (var picker = new AndroidJavaClass(PickerClass))
            {
                picker.CallStatic("show", title, outputFileName, maxSize);
            }
        }
    }
}
