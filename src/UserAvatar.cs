/*
 * Shows a user's picture from a URL, with a default avatar and initials while no image is shown.
 * Init stores the requested URL and starts a fetch. A result is used only if no later Init has
 * changed requestedUrl. If the fetch fails, the last URL that loaded is fetched again; currentUrl
 * changes only after a load succeeds.
 */
using Assets.Scripts.Common.Services;
using UnityEngine;
using UnityEngine.UI;

public class UserAvatar : MonoBehaviour
{
    [SerializeField] private RawImage avatarImage;
    [SerializeField] private GameObject defaultAvatar;
    [SerializeField] private Text initialsLabel;
    [SerializeField] private AspectRatioFitter aspectFitter;

    private string currentUrl = string.Empty;
    /// <summary>The URL asked for last; an answer for an earlier one is dropped.</summary>
    private string requestedUrl;

    private Vector2 defaultAvatarImageSize;
    public Texture2D CurrentTexture => avatarImage.texture as Texture2D;
    void Awake()
    {
        // Kept so SetTexture can put back the size set in the scene whenever a texture is applied.
        defaultAvatarImageSize = avatarImage.rectTransform.sizeDelta;
    }

    private void SetTexture(Texture2D tex)
    {
        defaultAvatar.SetActive(false);
        if (defaultAvatarImageSize != Vector2.zero)
        {
            avatarImage.rectTransform.sizeDelta = defaultAvatarImageSize;
        }

        if (aspectFitter == null)
        {
            aspectFitter = avatarImage.GetComponent<AspectRatioFitter>();
        }
        avatarImage.texture = tex;
        aspectFitter.aspectRatio = ((float) tex.width / tex.height);
    }

    public void Init(string url, string initials = null)
    {
        if (initials != null)
        {
            initialsLabel.text = initials;
        }

        // The default shows for an empty URL or while no texture is set yet.
        defaultAvatar.SetActive(string.IsNullOrEmpty(url) || avatarImage.texture == null);

        requestedUrl = url;
        // An empty URL or the current URL starts no fetch, so any texture already shown stays.
        if (string.IsNullOrEmpty(url) || url.Equals(currentUrl))
        {
            return;
        }

        ImageService.GetImage(url)
            .Then(cachedImage =>
            {
                if (url != requestedUrl)
                    return;
                SetTexture(cachedImage);
                currentUrl = url;
               
                // Asks Unity to unload assets that nothing references any more, once the new
                // texture is in place.
                Resources.UnloadUnusedAssets();
            })
            .Catch(ex =>
            {
                // The last image that did load comes back; with none loaded yet there is none.
                if (url != requestedUrl || string.IsNullOrEmpty(currentUrl))
                    return;
                ImageService.GetImage(currentUrl)
                    .Then(SetTexture);
            });
    }
}
