/*
 * Collects first and last names into the profile model. Start attaches a validator to the
 * first-name field only and keeps Next disabled until an edit of that field ends with valid text.
 * It also starts a coroutine that fills localized placeholders. Next_Click copies both texts onto
 * the model stored by Init and hands it to ConfirmAction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common.Services.API;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.Navigation;
using Assets.Scripts.Common.Services.Notification;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;

namespace Assets.Scripts.UI
{
	public class UserNameScreen : BaseScreen
	{
		[SerializeField] private CustomInputField firstNameInput;
		[SerializeField] private CustomInputField lastNameInput;
		[SerializeField] private Button nextButton;
		[SerializeField] private GameObject backButton;

		private UserProfileModel model;
		
		public Action<UserProfileModel> ConfirmAction { get; set; }

		private void Start()
		{
			// The last name gets no validator, so Next's state never depends on it.
			firstNameInput.AddValidator(new NameTextValidator(2, 30));
			nextButton.interactable = false;
			
			// CustomInputField adds its own OnEndEdit validation listener in Awake, which runs
			// before this Start, so IsTextValid already reflects the finished edit here.
			firstNameInput.InputField.OnEndEdit.AddListener((s, r) =>
			{
				nextButton.interactable = firstNameInput.IsTextValid;
			});
            StartCoroutine(SetPlaceholders());
		}

		private System.Collections.IEnumerator SetPlaceholders()
        {
            // Waits while either field is uninitialized; the loop stops once both are ready.
            while (!firstNameInput.InputField.Initialized || !lastNameInput.InputField.Initialized)
            {
                // Polls every 0.2 seconds until both fields are initialized, so the placeholders
                // are not written earlier.
                yield return new WaitForSeconds(0.2f);
            }

            firstNameInput.InputField.PlaceHolderText = LocalizationService.Instance.GetTextByKey("FirstName");
			lastNameInput.InputField.PlaceHolderText = LocalizationService.Instance.GetTextByKey("LastName");
        }

		public void Init(UserProfileModel model)
		{
			this.model = model;
			backButton.SetActive(!Navigator.Instance.IsHistoryEmpty);
		}

		public void Next_Click()
		{
			model.FirstName = firstNameInput.InputField.GetText();
			model.LastName = lastNameInput.InputField.GetText();
			
			ConfirmAction.Invoke(model);
		}
	}
}
