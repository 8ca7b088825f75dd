/*
 * Shows the user's birth date and zodiac sign, then confirms the profile either on Next_Click or
 * automatically after 3 seconds.
 */
using System;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.UI.Base;

public class UserSignScreen : BaseScreen
{
	[SerializeField] private Text dayLabel;
	[SerializeField] private Text monthLabel;
	[SerializeField] private Text yearLabel;

    [SerializeField] private Text signNameLabel;
    [SerializeField] private GameObject signGameObject;
    [SerializeField] private Image signImage;

    public Action<UserProfileModel> ConfirmAction { get; set; }

    UserProfileModel model;

    public void Init (UserProfileModel m)
    {
        // The sign stays hidden while the labels and image are filled, and is shown only once they
        // are set.
        signGameObject.SetActive(false);

        model = m;

        dayLabel.text = model.DateOfBirth.Value.Day.ToString();
        monthLabel.text = AppStrings.GetMonthNameByNumber(model.DateOfBirth.Value.Month);
        yearLabel.text = model.DateOfBirth.Value.Year.ToString();

        signNameLabel.text = model.ZodiacSignName;
        // First throws unless SharedContent has a sign whose SignName exactly equals
        // ZodiacSignName.
        signImage.sprite = SharedContent.Instance.Signs.First(x => x.SignName.Equals(model.ZodiacSignName)).GoldImage;

        signGameObject.SetActive(true);
        // After 3 seconds the screen confirms by itself. It uses Invoke by method name, so a
        // manual Next_Click before then cancels the timed call.
        this.InvokeAction(Next_Click, 3);
    }

    public void Next_Click()
    {
        // The timed call also arrives here, where cancelling with nothing pending has no effect.
        this.CancelInvokeAction(Next_Click);
        ConfirmAction(model);
    }
}
