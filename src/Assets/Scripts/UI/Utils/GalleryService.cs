using System;
using Kakera;
using RSG;
using UnityEngine;

namespace Assets.Scripts.UI.Utils
{
    /// <summary>
    /// Picks an image from the device gallery through Unimgpicker and hands back its local path.
    /// </summary>
    public class GalleryService : MonoBehaviour
    {
        public static GalleryService Instance { get; private set; }

        [SerializeField] private Unimgpicker imagePicker;

        private Promise<string> pending;

        private void Awake()
        {
            Instance = this;
            // The picker plugin answers by SendMessage to the object named "Unimgpicker".
            imagePicker.name = "Unimgpicker";
            imagePicker.Completed += path => Settle(p => p.Resolve(path));
            imagePicker.Failed += message => Settle(p => p.Reject(new Exception(message)));
        }

        public IPromise<string> GetImage()
        {
            if (pending != null)
            {
                return pending;
            }
            pending = new Promise<string>();
            var result = pending;
            imagePicker.Show("Select Image", "gallery_image.jpg", 1024);
            return result;
        }

        private void Settle(Action<Promise<string>> settle)
        {
            var promise = pending;
            pending = null;
            if (promise != null)
            {
                settle(promise);
            }
        }
    }
}
