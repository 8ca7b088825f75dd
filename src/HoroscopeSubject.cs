/*
 * Shows one horoscope subject as a button with a title and an optional icon loaded from a URL, and
 * reports the subject's key when clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common.Services;
using Assets.Scripts.Common.Services.API.Models.Horoscope;

public class HoroscopeSubject : MonoBehaviour
{
	[SerializeField] private Button button;
	[SerializeField] private Text label;
	[SerializeField] private RawImage icon;

	public string Key { get; private set; }

	public void Init(HoroscopeSubjectModel model, Action<string> onClickAction)
	{
		label.text = model.Title;
		Key = model.Key;
		button.onClick.AddListener(() => { onClickAction(Key); });

		// With no icon URL, no request is made and the RawImage keeps its current texture.
		if (!string.IsNullOrEmpty(model.IconUrl))
		{
			ImageService.GetImage(model.IconUrl).Then(cachedImage => { return icon.texture = cachedImage; });
		}
	}
}
