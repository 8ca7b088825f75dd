/*
 * Collects a birth place for the profile model. The place autocomplete supplies the selection, and
 * Next_Click copies its id, address, coordinates and offset onto the model stored by Init, then
 * hands the model to ConfirmAction. Init must run before Next_Click, because the click writes to
 * that model. While the autocomplete list is open, the content is shifted and Next is disabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.Google.Models;
using Assets.Scripts.Common.Services.Navigation;
using Assets.Scripts.Common.Services.Notification;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.Common.Services.Metrics;
using Assets.Scripts.UI.Utils.PlaceAutocomplete;

namespace Assets.Scripts.UI
{
	public class UserBirthPlaceScreen : BaseScreen {
		[SerializeField] private PlaceAutocomplete placeAutocomplete;
		[SerializeField] private Button nextButton;
		[SerializeField] private RectTransform wholeContent;
		[SerializeField] private float wholeContentOffset;
		[SerializeField] private GameObject backButton;

		private UserProfileModel model;
		private Vector2 defaultContentOffset;
	
		public Action<UserProfileModel> ConfirmAction { get; set; }
		
		private void Start() {
			// Only the top edge's y is kept. Closed writes this vector to both edges, so their x
			// offsets are reset to 0.
			defaultContentOffset = new Vector2(0, wholeContent.offsetMax.y);
			placeAutocomplete.Opened.AddListener(() =>
			{
				// The content shifts only when its top offset is below the configured value. For
				// example, offsetMax.y 0 with wholeContentOffset 300 moves both edges to y 300,
				// while a larger current offset is left as is.
				if (wholeContent.offsetMax.y < wholeContentOffset)
				{
					wholeContent.offsetMin = wholeContent.offsetMax = new Vector2(0, wholeContentOffset);
				}

				nextButton.interactable = false;
			});
			placeAutocomplete.Closed.AddListener(() =>
			{
				wholeContent.offsetMax = wholeContent.offsetMin = defaultContentOffset;
				nextButton.interactable = true;
			});
			
			nextButton.interactable = false;
		}

		private void Update() {
			// This runs every frame, so on the next frame it overrides whatever the Opened and
			// Closed listeners set.
			nextButton.interactable = placeAutocomplete.SelectedPlace != null && !String.IsNullOrEmpty(placeAutocomplete.SelectedPlace.PlaceId);
		}
		
		public void Init(UserProfileModel model)
		{
			this.model = model;
			backButton.SetActive(!Navigator.Instance.IsHistoryEmpty);
		}

		public void Next_Click()
		{
			GeocodingResult place = placeAutocomplete.SelectedPlace;
			model.PlaceId = place.PlaceId;
			model.PlaceName = place.FormattedAddres;
			model.Latitude = place.Geometry.Location.Latitude;
			model.Longitude = place.Geometry.Location.Longtitude;
			// The place's offset is divided by 60 as a float, so for example 330 gives 5.5.
			model.UtcOffset = (float)place.UtcOffset / 60;

			ConfirmAction.Invoke(model);
		}
	}
}
