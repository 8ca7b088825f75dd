/*
 * Shows the user's profile from SharedContent: avatar, name, birth date and place, gender icon,
 * the first natal-chart story, and horoscope subject tiles. Each completed navigation refreshes
 * these. The natal chart and the subject list are requested from APIService only when
 * SharedContent lacks them, and the results are cached back there. Subject tiles are built once
 * per screen instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common.Services.API;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.Metrics;
using Assets.Scripts.Common.Services.Navigation;
using Assets.Scripts.Game.Services;
using Assets.Scripts.UI.Base;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services;
using Assets.Scripts.Common.Services.API.Models.Horoscope;
using Assets.Scripts.UI.Popups;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Avatar;
using Assets.Scripts.UI.Utils.Extensions;
using Assets.Scripts.UI.Utils.FirstTimeSteppers;
using Assets.Scripts.UI.Utils.StoryElements;
using Assets.Scripts.Utils.Extensions;

namespace Assets.Scripts.UI
{
	public class UserProfileScreen : BaseScreen {

		[Header("Top Section")]
		[SerializeField] private UserAvatar userAvatar; 
		[SerializeField] private Image genderIcon; 
		[SerializeField] private Text userNameLabel; 
		[SerializeField] private Text userBirthDateLabel; 
		[SerializeField] private Text userBirthPlaceLabel; 
		[SerializeField] private Button editProfileButton;
		[SerializeField] private Button settingsButton;

		[Header("Mid Section")]
		[SerializeField] private Button couponButton;

		[Header("Bottom Section")]
		[SerializeField] private RawImage storyImage;
		[SerializeField] private Text storyLabel;
		[SerializeField] private Button showStoryButton;
		[SerializeField] private Button shareStoryButton;
		[SerializeField] private AspectRatioFitter storyAspectRatioFitter;

		[Space(5)]
		[SerializeField] private HoroscopeSubject horoscopeSubjectPrefab;
		[SerializeField] private RectTransform horoscopeSubjectsContainer;

		private Vector2 defaultAvatarImageSize;
		
		public Action ShowSettingsAction { get; set; }
		public Action ShowEditProfileAction { get; set; }
		public Action ShowStoryAction { get; set; }
		public Action<string> ShowHoroscopeAction { get; set; }
	
		private readonly int maxStringLength = 25;

		void Start()
		{
			// The Invoke method groups bind the Action instances present at Start. A null property
			// therefore throws here, and reassigning a property later does not change what its
			// button calls.
			settingsButton.onClick.AddListener(ShowSettingsAction.Invoke);
			editProfileButton.onClick.AddListener(ShowEditProfileAction.Invoke);
			showStoryButton.onClick.AddListener(ShowStoryAction.Invoke);
			couponButton.onClick.AddListener(() =>
			{
				// The link is read from the shared profile on each tap, not at Start.
				Application.OpenURL(SharedContent.Instance.UserProfile.TouchOnelinks.ProfileLink);
			});
		}

		protected override void OnNavigationComplete()
		{
			var userProfile = SharedContent.Instance.UserProfile;
			
			userAvatar.Init(userProfile.AvatarUrl, userProfile.Initials);
			userNameLabel.text = userProfile.FullName;
			// hh and tt give 12-hour time with an AM/PM marker. The result is then cut to
			// maxStringLength, which is 25.
			userBirthDateLabel.text = string.Format("{0:hh:mm tt, MMM d, yyyy}", userProfile.DateOfBirth.Value).CutIfGreaterThen(maxStringLength);
			var placeNameElements = userProfile.PlaceName.Split(',');
			// Keeps only the first and last comma-separated parts, so "A, B, C" becomes "A, C". A
			// name without commas repeats itself as "A, A".
			userBirthPlaceLabel.text = $"{placeNameElements.First().Trim()}, {placeNameElements.Last().Trim()}".CutIfGreaterThen(maxStringLength);
			// Subtracting 1 from the gender value gives the GenderIcons index, so a gender value
			// of 1 uses the first icon.
			genderIcon.sprite = SharedContent.Instance.GenderIcons[(int)userProfile.Gender - 1];

			if (userProfile.NatalChart != null)
			{
				SetStoiesUI(userProfile.NatalChart, userProfile.Gender);
			}
			else
			{
				APIService.Instance.GetNatalHoroscope().Then(natalChart =>
				{
					// Caching the chart on the shared profile lets later navigations skip this
					// request.
					SharedContent.Instance.UserProfile.NatalChart = natalChart;
					SetStoiesUI(natalChart, SharedContent.Instance.UserProfile.Gender);
				});
			}
			
			SetHoroscopeSubjects();
		}

		/// <summary>
		/// Holds the built tiles. Once it has any, later calls return early so tiles are not
		/// duplicated on each navigation.
		/// </summary>
		private readonly List<HoroscopeSubject> existSubjects = new List<HoroscopeSubject>();
		private void SetHoroscopeSubjects()
		{
			if (existSubjects.Any())
			{
				return;
			}
			
			if (!SharedContent.Instance.HoroscopeSubjects.Any())
			{
				APIService.Instance.GetHoroscopeSubjects().Then(subjects =>
				{
					SharedContent.Instance.HoroscopeSubjects.AddRange(subjects);
					// Calls itself again after the fetch fills the shared list; an empty response
					// leaves the tiles unbuilt, with no further request.
					if (subjects.Any())
						SetHoroscopeSubjects();
				});
			}
			else
			{
				foreach (var subject in SharedContent.Instance.HoroscopeSubjects)
				{
					var subjectItem = Instantiate(horoscopeSubjectPrefab, horoscopeSubjectsContainer);
					// Passes the ShowHoroscopeAction value current at build time.
					subjectItem.Init(subject, ShowHoroscopeAction);
					existSubjects.Add(subjectItem);
				}
			}
		}

		private void SetStoiesUI(NatalChartModel chart, UserGender gender)
		{
			// With no story text, the label and image keep their previous content, but the share
			// button is still rebound.
			var firstStoryItem = chart.Texts.House.Texts.FirstOrDefault();

			if(firstStoryItem != null)
			{
				// Square brackets become bold rich-text tags, so "[Sun] in Leo" becomes
				// "<b>Sun</b> in Leo".
				storyLabel.text = firstStoryItem.ShortText.Replace("[", "<b>").Replace("]", "</b>");
				ImageService.GetImage(gender == UserGender.Female ? firstStoryItem.ImageForFemaleUrl : firstStoryItem.ImageForMaleUrl).Then(cachedImage => {
					SetupImage(cachedImage);
				});
			}

			// This method runs on every navigation, so the listeners are cleared first. Otherwise
			// one tap would share once per earlier call.
			shareStoryButton.onClick.RemoveAllListeners();
			shareStoryButton.onClick.AddListener(() => {
				NativeShare.Instance.ShareText(LocalizationService.Instance.GetTextByKey("ShareLink_Subject"), chart.ShareUrl);
			});
		}

		private void SetupImage(Texture2D tex)
		{
			// The aspect ratio is width over height, so an 800x400 texture gives 2.
			storyAspectRatioFitter.aspectRatio = (float)tex.width / tex.height;
			storyImage.texture = tex;
		}
	}
}
