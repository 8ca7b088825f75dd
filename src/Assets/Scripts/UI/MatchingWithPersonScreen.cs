/*
 * Shows a compatibility match with another person. Init only stores the match, the place and
 * whether the opponent is hidden, so it must run before navigation completes, because
 * OnNavigationComplete reads the match. OnNavigationComplete then fills the header, share button
 * and banner, and chooses one of two layouts: the couple natal map with a list of aspect items, or
 * placeholder infographics with a subscribe prompt. The caller of Subscribe receives OnSubscribed
 * and invokes it to switch the hidden layout to the full one. OnDisable puts the screen back into
 * its unfilled state for the next show.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.API.Models.Horoscope;
using Assets.Scripts.Common.Services.API.Models.Payloads;
using Assets.Scripts.Common.Services.Navigation;
using Assets.Scripts.Common.SignalR;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Extensions;
using Assets.Scripts.UI.Utils.Matching;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
	public class MatchingWithPersonScreen : BaseScreen
	{
		[SerializeField]
		private RectTransform contentContainer;
		[SerializeField]
		private NatalMap natalMap;
		[SerializeField]
		private Text headerText;
		[SerializeField]
		private SynastryBanner synastryBanner;
		[SerializeField]
		private RectTransform synastryBannerRectTransform;
		[SerializeField]
		private Button shareButton;
		[SerializeField]
		private Button subscribeButton;
		[SerializeField]
		private Button startChatButton;
		[SerializeField]
		private Button zodiacTouchButton;
		[SerializeField]
		private MatchingAspect aspectPrefab;
		[SerializeField]
		private ToggleGroup toggleGroup;
		[SerializeField]
		private List<GameObject> infographicAspects;
		[SerializeField]
		private Button backButton;

		/// <summary>
		/// Set by Init and read when the screen is shown, when the map and aspects are drawn and
		/// when the chat button is clicked.
		/// </summary>
		private MatchingWithUserModel match;
		private bool isHiddenOpponent = false;
		/// <summary>
		/// Passed unchanged to synastryBanner.Init.
		/// </summary>
		private int place = 0;

		/// <summary>
		/// The handler receives OnSubscribed as a callback and is expected to call it once the
		/// subscription succeeds, which reveals the hidden content.
		/// </summary>
		public Action<Action> Subscribe { get; set; }
		/// <summary>
		/// Receives the friend's Id first, then the match's Id.
		/// </summary>
		public Action<long, long> StartChat { get; set; }

		public void Init(MatchingWithUserModel m, int place = 0, bool isHiddenOpponent = false)
		{
			this.isHiddenOpponent = isHiddenOpponent;
			this.match = m;
			this.place = place;
		}

		private void Start()
		{
			// Start runs once, so these listeners are added only once; the map stays hidden until
			// OnNavigationComplete decides whether to show it.
			backButton.onClick.AddListener(Navigator.Instance.GoBack);
			natalMap.gameObject.SetActive(false);
			subscribeButton.onClick.AddListener(() => { this.Subscribe(this.OnSubscribed); } );
			// The lambda reads match at click time, so it uses whichever match the latest Init
			// stored.
			startChatButton.onClick.AddListener(() => { this.StartChat(match.Friend.Id, match.Id); });
			zodiacTouchButton.onClick.AddListener(() =>
			{
				Application.OpenURL(SharedContent.Instance.UserProfile.TouchOnelinks.MatchingDetailsLink);
			});
		}

		protected override void OnNavigationComplete()
		{
			base.OnNavigationComplete();
			// Scrolls the list back to the top on every show; the ScrollRect is looked up from the
			// container's parent upward.
			contentContainer.parent.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 1;
			headerText.text = match.Synastry.Description;
			// OnNavigationComplete runs on every show, so without clearing, each show would add
			// another listener and one click would share several times.
			shareButton.onClick.RemoveAllListeners();
			shareButton.onClick.AddListener(() => { NativeShare.Instance.ShareText(LocalizationService.Instance.GetTextByKey("ShareLink_Subject"), match.ShareUrl); });
			synastryBanner.Init(match, place);
			natalMap.gameObject.SetActive(!isHiddenOpponent);
			// The placeholder infographics are visible only while the opponent is hidden.
			infographicAspects.ForEach(a => a.SetActive(isHiddenOpponent));

			if (!isHiddenOpponent)
			{
				DrawMapAndFillAspects();
			}

			shareButton.gameObject.SetActive(!isHiddenOpponent);
			// The subscribe button's parent panel is shown only in the hidden layout.
			subscribeButton.transform.parent.gameObject.SetActive(isHiddenOpponent);
			ToggleSynastryBanner();
		}

		/// <summary>
		/// Does the same work as the visible branch of OnNavigationComplete, plus reactivating any
		/// MatchingAspect children under the container.
		/// </summary>
		private void OnSubscribed()
		{
			// The opponent stays revealed when the screen is shown again without a new Init.
			isHiddenOpponent = false;
			shareButton.gameObject.SetActive(true);
			infographicAspects.ForEach(a => a.SetActive(false));
			subscribeButton.transform.parent.gameObject.SetActive(false);
			this.contentContainer.ActivateChildren<MatchingAspect>();
			ToggleSynastryBanner();
			DrawMapAndFillAspects();
		}

		private void ToggleSynastryBanner()
		{
			// The banner is 360 high when the friend exists and is a chat member, and 280
			// otherwise, including when Friend is null.
			synastryBannerRectTransform.sizeDelta = new Vector2(synastryBannerRectTransform.sizeDelta.x, match.Friend != null && match.Friend.IsChatMember ? 360 : 280);
		}

		private void DrawMapAndFillAspects()
		{
			natalMap.gameObject.SetActive(true);
			natalMap.DrawCoupleMap(match.Synastry);
			natalMap.AnimateMap();

			// Sorts in place on the model, highest score first, so the stored match stays
			// reordered; scores 40, 90, 65 become 90, 65, 40.
			match.Synastry.Aspects = match.Synastry.Aspects.OrderByDescending(x => x.Score).ToList();
			this.match.Synastry.Aspects.ForEach(aspect =>
			{
				// One prefab instance per aspect, all sharing toggleGroup; First throws if no
				// planet in SharedContent has the aspect's planet name.
				var newObject = Instantiate(this.aspectPrefab, this.contentContainer);
				newObject.Init(new MatchingAspectModel
				{
					AspectTitle = aspect.Title,
					PercentagesValue = aspect.Score,
					FirstPlanetImage = SharedContent.Instance.Planets.First(x => x.name == aspect.PlanetOne).image,
					SecondPlanetImage = SharedContent.Instance.Planets.First(x => x.name == aspect.PlanetTwo).image,
					Description = aspect.Text,
				}, this.toggleGroup);
			});
			// Keeps the share button after the newly added aspect items.
			shareButton.transform.SetAsLastSibling();
		}

		/// <summary>
		/// Removing the aspect items here is what stops the next DrawMapAndFillAspects from adding
		/// duplicates.
		/// </summary>
		private void OnDisable()
		{
			natalMap.ResetMap();
			synastryBanner.Reset();
			shareButton.gameObject.SetActive(false);
			infographicAspects.ForEach(a => a.SetActive(true));
			this.contentContainer.RemoveChildren<MatchingAspect>();
		}
	}
}
