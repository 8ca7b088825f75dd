/*
 * Collects an email for a password reset. Start adds an email validator, enables the reset button
 * only when an edit ends with valid text, and sets the localized placeholder once the input is
 * initialized. ResetPassword_Click hands the email to ResetPasswordAction and locks the form; the
 * owner then calls OnSendingResult, which shows the done button and dims the texts. OnEnable
 * restores the starting state each time the screen is shown.
 */
using System;
using System.Collections;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class ResetPasswordScreen : BaseScreen
    {
        [SerializeField]
        private CustomInputField emailInputField;
        [SerializeField]
        private Button resetPasswordButton;
        [SerializeField]
        private Button doneButton;
        [SerializeField]
        private Text titleText;
        [SerializeField]
        private Text infoText;
        [SerializeField]
        private Text doneInfoLabel;

        private readonly Color inactiveTextColor = new Color(255f, 255f, 255f, 0.5f);
        private readonly Color activeTextColor = new Color(255f, 255f, 255f, 1f);

        public Action<string> ResetPasswordAction { get; set; }

        private void Start()
        {
            emailInputField.AddValidator(new EmailTextValidator());
            // Validity is rechecked only when editing ends, not on each keystroke.
            emailInputField.InputField.OnEndEdit.AddListener((a, b) => { resetPasswordButton.interactable = emailInputField.IsTextValid; });

            StartCoroutine(SetPlaceholders());
        }

        /// <summary>
        /// Polls every 0.2 seconds until the input field reports Initialized, then sets the
        /// placeholder once.
        /// </summary>
        private IEnumerator SetPlaceholders()
        {
            while (!emailInputField.InputField.Initialized)
            {
                yield return new WaitForSeconds(0.2f);
            }

            emailInputField.InputField.PlaceHolderText = LocalizationService.Instance.GetTextByKey("Email");
        }

        /// <summary>
        /// Does not validate here; the button becomes interactable only after valid input. Locking
        /// the field and hiding the button keeps a second request from being sent until OnEnable
        /// runs again.
        /// </summary>
        public void ResetPassword_Click()
        {
            ResetPasswordAction(emailInputField.InputField.GetText());
            emailInputField.InputField.interactable = false;
            resetPasswordButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Called by the owner after the request; shows the done button and switches title and info
        /// to the inactive color.
        /// </summary>
        public void OnSendingResult(string msg)
        {
            doneButton.gameObject.SetActive(true);
            titleText.color = inactiveTextColor;
            infoText.color = inactiveTextColor;
        }

        /// <summary>
        /// Skips the whole reset when the input field's InputField is null.
        /// </summary>
        private void OnEnable()
        {
            if (emailInputField.InputField == null)
            {
                return;
            }

            emailInputField.InputField.interactable = true;
            emailInputField.InputField.SetText(string.Empty);
            emailInputField.validationErrorLabel.text = string.Empty;

            resetPasswordButton.gameObject.SetActive(true);
            // The reset button is shown but disabled until a valid email has been entered.
            resetPasswordButton.interactable = false;

            doneButton.gameObject.SetActive(false);
            titleText.color = activeTextColor;
            infoText.color = activeTextColor;
        }
    }
}
