/*
 * Fills a celebrity bundle tile from its model: name, person count, a price badge and a background
 * image. The badge is set only when a price label is wired, and it is hidden for users with a
 * subscription. The background comes from the model's stored texture, or is loaded from ImageUrl
 * and saved back on the model.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services;

namespace Assets.Scripts.UI.Utils {
    [RequireComponent(typeof(Button))]
    public class CelebretiesBundle : MonoBehaviour {
        [SerializeField] private Text nameLabel;
        [SerializeField] private Text personsAmountLabel;
        [SerializeField] private Text priceLabel;
        [SerializeField] private RawImage backgroundImage;
        [SerializeField] private Image priceBackgroundImage;
        [SerializeField] private Color freeColor;
        [SerializeField] private Color withSubscriptionColor;
        
        public CelebretiesBundleModel BundleModel { get; private set; }

        public void Init(CelebretiesBundleModel bundle)
        {
            BundleModel = bundle;
            nameLabel.text = bundle.Name;
            // The count is the number of CelebretiesIds, followed by the localized word for
            // persons.
            personsAmountLabel.text = $"{bundle.CelebretiesIds.Count} {LocalizationService.Instance.GetTextByKey("Persons")}";
            if (priceLabel != null)
            {
                // Any positive price shows "WithSubscription"; zero or below shows "Free".
                priceLabel.text = LocalizationService.Instance.GetTextByKey(bundle.Price > 0 ? "WithSubscription" : "Free");
                // priceBackgroundImage must be assigned whenever priceLabel is, because only the
                // label is null-checked.
                priceBackgroundImage.color = bundle.Price > 0 ? withSubscriptionColor : freeColor;
                priceBackgroundImage.gameObject.SetActive(!SharedContent.Instance.UserProfile.HasSubscription);
            }

            // A bundle with neither an image nor an ImageUrl leaves whatever texture the tile
            // already shows.
            if (bundle.Image != null)
            {
                backgroundImage.texture = bundle.Image;
            }
            else if (!string.IsNullOrEmpty(bundle.ImageUrl))
            {
                ImageService.GetImage(bundle.ImageUrl).Then(cachedImage =>
                {
                    // A tile initialised with another bundle meanwhile keeps that bundle's image.
                    if (BundleModel == bundle)
                        backgroundImage.texture = cachedImage;
                    // The downloaded texture is saved on its own bundle's model so later Init
                    // calls use it without loading again.
                    bundle.Image = cachedImage;
                });
            }
        }
    }
}
