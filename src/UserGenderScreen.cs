/*
 * Lets the user pick a gender for a profile. Next is enabled only while a gender other than
 * NotSpecified is chosen, and confirming writes that gender into the profile passed to Init before
 * handing the profile to ConfirmAction.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.Navigation;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils.Gender;

public class UserGenderScreen : BaseScreen
{
    [SerializeField] private GenderPicker genderPicker;
    [SerializeField] private Button nextButton;
    [SerializeField] private GameObject backButton;

	public Action<UserProfileModel> ConfirmAction { get; set; }

	UserProfileModel profile;

    public void Init (UserProfileModel model)
	{
        profile = model;
        genderPicker.Init(profile.Gender);
        // The back button appears only when the navigator has history to go back to.
        backButton.SetActive(!Navigator.Instance.IsHistoryEmpty);
    }

    private void Update()
    {
        nextButton.interactable = genderPicker.GetGender() != UserGender.NotSpecified;
    }

    public void Next_Click()
    {
        profile.Gender = genderPicker.GetGender();
        ConfirmAction(profile);
    }
}
