/*
 * Lets the user pick a profile photo from the gallery and passes the model on. The isUploading
 * flag drives ToggleButtons. While it is true, Skip and Upload are shown; once a photo is set, or
 * the model already has an avatar, Next and Change are shown instead. Both Next_Click and
 * Skip_Click show the spinner, and Init hides it again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common.Services.API;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.Metrics;
using Assets.Scripts.Common.Services.Navigation;
using Assets.Scripts.Common.Services.Notification;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;

namespace Assets.Scripts.UI
{
	public class UserPhotoScreen : BaseScreen
	{
		[SerializeField] private UserAvatar userAvatar;
		[SerializeField] private GameObject circleAroundAvatar;
		[SerializeField] private GameObject spinner;

		[Space(10)]
		[SerializeField] private Button uploadPhotoButton;
		[SerializeField] private Button changePhotoButton;

		[Space(10)]
		[SerializeField] private GameObject nextButton;
		[SerializeField] private GameObject skipButton;

		[SerializeField] private GameObject backButton;
		
		private UserProfileModel model;
		
		private bool isUploading;
		private Vector2 defaultAvatarImageSize;
		
		public Action<UserProfileModel> ConfirmAction { get; set; }
		public Action SkipAction { get; set; }
		
		private void Start()
		{
			// Color components are 0 to 1 floats, so only alpha matters here. Alpha 0 hides the
			// avatar until SetAvatar makes it opaque.
			userAvatar.GetComponent<Image>().color = new Color(255, 255, 255, 0);
			circleAroundAvatar.SetActive(false);

			uploadPhotoButton.onClick.AddListener(() =>
			{
				// Upload and Change run the same gallery request, and the picked path goes to
				// SetAvatar.
				GalleryService.Instance.GetImage().Then(s =>
				{
					SetAvatar(s);
				});
			});

			changePhotoButton.onClick.AddListener(() =>
			{
				GalleryService.Instance.GetImage().Then(s =>
				{
					SetAvatar(s);
				});
			});
		}

		private void SetAvatar(string path)
		{
			// This reads model.Initials, so Init must have stored a model before a photo is
			// picked.
			userAvatar.Init(path, model.Initials);
			userAvatar.GetComponent<Image>().color = new Color(255, 255, 255, 255);

			isUploading = false;
			circleAroundAvatar.SetActive(true);
			ToggleButtons();

			// Asks Unity to free assets that are no longer referenced after the avatar changes.
			Resources.UnloadUnusedAssets();
		}

		private void ToggleButtons()
		{
			skipButton.SetActive(isUploading);
			uploadPhotoButton.gameObject.SetActive(isUploading);
			
			nextButton.SetActive(!isUploading);
			changePhotoButton.gameObject.SetActive(!isUploading);
		}

		public void Init(UserProfileModel model) {
			spinner.SetActive(false);
			// A model without AvatarImage starts in the upload state.
			isUploading = model.AvatarImage == null;
			ToggleButtons();
			this.model = model;
			backButton.SetActive(!Navigator.Instance.IsHistoryEmpty);
		}

		public void Next_Click()
		{
			spinner.SetActive(true);
			
			// The texture is copied only while Next is shown. Next is shown after a photo is
			// picked, or when the model already had an avatar at Init.
			if(nextButton.activeInHierarchy)
			{
				model.AvatarImage = userAvatar.CurrentTexture;
			}
			
			ConfirmAction.Invoke(model);
		}

		public void Skip_Click()
		{
			spinner.SetActive(true);
			SkipAction.Invoke();
		}
	}
}
