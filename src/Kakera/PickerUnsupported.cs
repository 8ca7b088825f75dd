/*
 * Fallback for platforms other than Android: it logs an error and, if a GameObject named
 * Unimgpicker exists, sends it an OnFailure message.
 */
using UnityEngine;

namespace Kakera
{
    class PickerUnsupported : IPicker
    {
		public void Show(string title, string outputFileName, int maxSize)
		{
            var message = "Unimgpicker is not supported on this platform.";
            Debug.LogError(message);
            var obj = GameObject.Find("Unimgpicker");
            if (obj != null)
            {
                obj.SendMessage("OnFailure", message);
            }
        }
    }
}
