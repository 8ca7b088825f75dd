/*
 * Shows a celebrity's name and avatar in a bundle list and returns the model with the loaded
 * avatar attached.
 */
using Assets.Scripts.UI.Utils.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common.Services;
using Assets.Scripts.Common.Services.API.Models;

public class CelebrityInBundleItem : MonoBehaviour
{
    [SerializeField] private UserAvatar avatar;
    [SerializeField] private Text nameLabel;

    PersonModel self;
    /// <summary>
    /// Once the avatar has loaded, the getter writes its texture into the same model passed to
    /// Init, so callers get the picture without loading it again.
    /// </summary>
    public PersonModel CurrentProfile
    {
        get
        {
            if (avatar.CurrentTexture != null)
            {
                self.AvatarImage = avatar.CurrentTexture;
            }
            return self;
        }
    }

	public void Init(PersonModel model)
	{
        nameLabel.text = model.FullName;
        avatar.Init(model.AvatarUrl, model.Initials);
        self = model;
        gameObject.SetActive(true);
    }
}
