/*
 * Shows a texture full screen at its own aspect ratio and releases it when closed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Chat
{
    public class FullScreenImagePreview : MonoBehaviour
    {
        [SerializeField] private Button closeButton;
        [SerializeField] private RawImage rawImage;
        [SerializeField] private AspectRatioFitter fitter;

        private void Start()
        {
            closeButton.onClick.AddListener(() =>
            {
                gameObject.SetActive(false);
                rawImage.texture = null;
                // The texture reference is cleared first, so UnloadUnusedAssets can free it if
                // nothing else holds it.
                Resources.UnloadUnusedAssets();
            });
        }

        public void Init(Texture tex)
        {
            // The float cast avoids integer division; for example, 1920 by 1080 gives about 1.78
            // rather than 1.
            fitter.aspectRatio = ((float) tex.width / tex.height);
            rawImage.texture = tex;
            gameObject.SetActive(true);
        }
    }
}
