/*
 * A Unity component that picks the Android implementation or the fallback when it is created and
 * forwards Show to it. It turns OnComplete and OnFailure messages, such as the one the fallback
 * sends by name, into the Completed and Failed events.
 */
using UnityEngine;

namespace Kakera
{
    public class Unimgpicker : MonoBehaviour
    {
        public delegate void ImageDelegate(string path);
        public delegate void ErrorDelegate(string message);
        public event ImageDelegate Completed;
        public event ErrorDelegate Failed;

        /// <summary>
        /// The platform is checked once, when the component's fields are initialized.
        /// </summary>
        IPicker picker = Application.platform == RuntimePlatform.Android ? (IPicker)new PickerAndroid() : new PickerUnsupported();

		public void Show(string title, string outputFileName, int maxSize)
        {
            picker.Show(title, outputFileName, maxSize);
        }

        void OnComplete(string path)
        {
            // Nothing is raised when no handler is subscribed.
            if (Completed != null) Completed(path);
        }

        void OnFailure(string message)
        {
            if (Failed != null) Failed(message);
        }
    }
}
