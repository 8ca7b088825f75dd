/*
 * Fills a result slide from a description item with bold-marked text, a background image chosen by
 * gender and fetched asynchronously, and share and play-again buttons that call the caller's
 * callbacks. When the image arrives, SetupImage sizes the fitter to it.
 */
using System;
using Assets.Scripts.Common.Services;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.API.Models.Horoscope;
using UnityEngine;
using UnityEngine.UI;

public class PresentationSlide : MonoBehaviour
{
    [SerializeField] private Text messageLabel;
    [SerializeField] private RawImage backgroundImage;
    [SerializeField] private Button playAgainButton;
    [SerializeField] private Button shareButton;
    [SerializeField] private AspectRatioFitter aspectRatioFitter;

    public void Init(DescriptionItem description, UserGender gender, Action onShare, Action onPlayAgain)
    {
        // Square brackets become rich-text bold tags, so "a [b] c" shows b in bold.
        messageLabel.text = description.ShortText.Replace("[", "<b>").Replace("]", "</b>");
        ImageService.GetImage(gender == UserGender.Female ? description.ImageForFemaleUrl : description.ImageForMaleUrl).Then(SetupImage);
        // AddListener adds to earlier listeners, so calling Init twice fires each callback twice
        // per click.
        shareButton.onClick.AddListener(() => { onShare(); });
        playAgainButton.onClick.AddListener(() => { onPlayAgain(); });
    }

    private void SetupImage(Texture2D tex)
    {
        // Width over height as a float, so a 1024x512 texture gives 2.
        aspectRatioFitter.aspectRatio = ((float) tex.width / tex.height);
        backgroundImage.texture = tex;
    }

    public void ToggleButtons(bool isOn)
    {
        shareButton.gameObject.SetActive(isOn);
        playAgainButton.gameObject.SetActive(isOn);
    }
}
