/*
 * Shares content through Android's share chooser. ShareText sends plain text, and ShareScreenshot
 * captures the screen, waits, then sends the PNG with ShareMessage. The isProcessing flag makes
 * ShareScreenshot skip new requests while a capture coroutine runs, and Instance points at the
 * most recently awakened component.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.UI.Utils
{
    public class NativeShare : MonoBehaviour
    {
        public static NativeShare Instance { get; private set; }
        public string ScreenshotName = "screenshot.png";
        public string subject;
        public string ShareMessage;
        public string url;

        private bool isProcessing;

        private void Awake()
        {
            Instance = this;
        }

        public void ShareScreenshot()
        {
            if (!isProcessing)
            {
                StartCoroutine(ShareScreenshotCo());
            }
        }

        public void ShareText(string subj = "", string text = "")
        {
            // Builds an ACTION_SEND intent of type text/plain with text and subject extras, wraps
            // it in a chooser and starts it from Unity's current activity.
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", new object[0] { });
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
            intentObject.Call<AndroidJavaObject>("setType", "text/plain");
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), text);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subj);
            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Share by ...");
            currentActivity.Call("startActivity", jChooser);
        }

        public IEnumerator ShareScreenshotCo()
        {
            isProcessing = true;
            // Waiting for the end of the frame lets the frame finish rendering before the capture.
            yield return new WaitForEndOfFrame();
            // The share points at this path under persistentDataPath, while the capture itself is
            // given only the file name.
            string screenShotPath = Application.persistentDataPath + "/" + ScreenshotName;
            ScreenCapture.CaptureScreenshot(ScreenshotName);
            // The one-second pause gives the screenshot time to be written before it is shared.
            yield return new WaitForSeconds(1f);
            // In the editor the capture still happens, but nothing is shared.
            if (!Application.isEditor)
            {
                AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
                AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", new object[0] { });
                intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
                AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
                AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + screenShotPath);
                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
                intentObject.Call<AndroidJavaObject>("setType", "image/png");
                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), ShareMessage);
                AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Share by ...");
                currentActivity.Call("startActivity", jChooser);
            }

            // The flag is cleared only after the share starts, so ShareScreenshot ignores calls
            // made during the capture and the wait.
            isProcessing = false;
        }
    }
}
