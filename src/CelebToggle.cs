/*
 * Shows one numbered celebrity entry in a toggle list. Init sets the rank, crown and colors, joins
 * the shared toggle group and loads the avatar. When the toggle turns on, it passes the avatar's
 * current texture and its scroll position to OnSelected.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common.Services.API.Models;

[RequireComponent(typeof(Toggle))]
public class CelebToggle : MonoBehaviour
{
	[SerializeField] private GameObject crownImage;
	[SerializeField] private Image backgroundImage;
	[SerializeField] private UserAvatar avatar;
	[SerializeField] private Text numberLabel;
	[SerializeField] private Color topRateBackgroundColor;
	[SerializeField] private Color generalBackgroundColor;

	public Action<Texture2D, float> OnSelected { get; set; }

	public Toggle ToggleInstance { get; private set; }
	public Color CurrentColor { get; private set; }
	public float PositionInScroll { get; private set; }

	public void Init(PersonModel celeb, int index, bool isTop, ToggleGroup toggleGroup, float positionInScroll)
	{
		PositionInScroll = positionInScroll;
		crownImage.SetActive(isTop);
		// index is zero-based, so index 0 is shown as "#1".
		numberLabel.text = "#" + (index + 1);
		CurrentColor = isTop ? topRateBackgroundColor : generalBackgroundColor;
		backgroundImage.color = CurrentColor;
		ToggleInstance = GetComponent<Toggle>();
		// In the shared group, turning this toggle on turns the others off. Each of them then
		// hides its background and sets its number label back to white.
		ToggleInstance.group = toggleGroup;
		ToggleInstance.onValueChanged.AddListener(isOn =>
		{
			backgroundImage.gameObject.SetActive(isOn);
			if (isOn)
			{
				numberLabel.color = CurrentColor;
				OnSelected(avatar.CurrentTexture, PositionInScroll);
			}
			else
			{
				numberLabel.color = Color.white;
			}
		});

		avatar.Init(celeb.AvatarUrl, celeb.Initials);
	}
}
