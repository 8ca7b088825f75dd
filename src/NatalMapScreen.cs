/*
 * Natal chart screen. Init writes the owner's name, birth date and place, and rebuilds one
 * description toggle per house in numeric order. It also rebinds the share button to the chart's
 * share URL, then draws and animates the map once the screen transition has had time to finish.
 * The map is reset whenever the screen is disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Extensions;
using UnityEngine.Events;

public class NatalMapScreen : BaseScreen
{
	[SerializeField] private Text ownerBirthdateInfoLabel;
	[SerializeField] private NatalMap natalMap;
	[SerializeField] private RectTransform container;
	
	[SerializeField] private MyNatalChartHouseDescription houseButtonPrefab;

	[SerializeField] private Button shareButton;
	[SerializeField] private Button showPresentationButton;
	[SerializeField] private Button zodiacTouchButton;
	[SerializeField] private ToggleGroup toggleGroup;

	public Action ShowPresentation { get; set; }

	List<MyNatalChartHouseDescription> descriptions = new List<MyNatalChartHouseDescription>();

	public void Start()
	{
		zodiacTouchButton.onClick.AddListener(() =>
		{
			Application.OpenURL(SharedContent.Instance.UserProfile.TouchOnelinks.NatalChartLink);
		});
	}
	public void Init(UserProfileModel profile)
	{
		// Only the first and last comma-separated parts are shown, so "City, Region, Country"
		// becomes "City, Country". With no comma, both parts are the whole name.
		var placeParts = profile.PlaceName.Split(',');
		ownerBirthdateInfoLabel.text = string.Format("{0}, {1:d MMM yyyy, hh:mm tt}\n{2},{3}", profile.FullName, profile.DateOfBirth.Value, placeParts.First(), placeParts.Last());
		
		descriptions.Clear();
		container.RemoveChildren<MyNatalChartHouseDescription>();

		// Sorting by the number after "House" puts House2 before House10, which text order would
		// not. Each name must leave a valid integer, or int.Parse throws.
		var orderedHouses = profile.NatalChart.Texts.House.Texts.OrderBy(i => int.Parse(i.HouseName.Replace("House", "")))
					   .ToList();

		foreach (var house in orderedHouses)
		{
			var button = Instantiate(houseButtonPrefab, container);
			button.Init(house, toggleGroup);
			descriptions.Add(button);
		}
		
		// Removing the old listeners first means repeated Init calls leave a single share
		// listener, bound to the latest profile.
		shareButton.onClick.RemoveAllListeners();
		
		shareButton.onClick.AddListener(() =>
		{
			NativeShare.Instance.ShareText(LocalizationService.Instance.GetTextByKey("ShareLink_Subject"), profile.NatalChart.ShareUrl);
		});

		// Drawing waits TransitionDuration seconds, then runs on the main thread, where Unity
		// objects can be touched.
		Observable.Timer(TimeSpan.FromSeconds(TransitionDuration)).ObserveOnMainThread().Subscribe(_ =>
		{
			natalMap.DrawPersonalMap(profile.NatalChart);
			natalMap.AnimateMap();
		});
	}

	public void ShowPresentation_Click()
	{
		ShowPresentation();
	}

	private void OnDisable()
	{
		natalMap.ResetMap();
	}
}
