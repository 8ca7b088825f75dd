/*
 * Email and password sign-in. Start adds an email-format validator and a length validator for the
 * password, sets localized placeholders once both inputs are initialized, and subscribes to
 * WrongCredentialsMessage. Confirm_Click validates, passes the credentials to ConfirmAction and
 * shows a spinner; a failure message later hides it and fills the error labels. Every ChangeState
 * hides the spinner and clears the password, and becoming visible also deletes stored auth data
 * from PlayerPrefs.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Common.Messages;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Enums;
using System;
using System.Collections;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common.Services.API.Models.Responses;

namespace Assets.Scripts.UI
{
    public class SignInScreen : BaseScreen
    {
        [SerializeField]
        private CustomInputField emailInput;
        [SerializeField]
        private CustomInputField passwordInput;
        [SerializeField]
        private Button nextButton;
        [SerializeField]
        private GameObject spinner;

        public Action<string, string> ConfirmAction { get; set; }
        public Action FacebookLoginAction { get; set; }
        public Action GoToLogInAction { get; set; }

        private void Start()
        {
            emailInput.AddValidator(new EmailTextValidator());
            // Password length bounds are 4 and 30.
            passwordInput.AddValidator(new LengthTextValidator(4, 30));
            StartCoroutine(SetPlaceholders());
            // WrongCredentialsMessage is received while the screen is inactive too, so
            // HandleFailure filters by activeInHierarchy. The subscription ends when the screen is
            // destroyed.
            MessageBroker.Default.Receive<WrongCredentialsMessage>().Subscribe(mes =>
            {
                this.HandleFailure(mes.Payload);
            }).AddTo(this);
        }

        public override void ChangeState(ScreenStates newState, bool isReverse = false)
        {
            // Runs on every state change, not only on Visible.
            spinner.SetActive(false);
            passwordInput.InputField.SetText(string.Empty);
            if(newState == ScreenStates.Visible)
            {
                // Becoming visible deletes the stored auth info, attribution data, avatar-skipped
                // flag and last-screen key.
                PlayerPrefs.DeleteKey(AppStrings.AUTH_INFO_KEY);
                PlayerPrefs.DeleteKey(AppStrings.AF_OPEN_ATTRIBUTION_DATA_KEY);
                PlayerPrefs.DeleteKey(AppStrings.AVATAR_SKIPED_KEY);
                PlayerPrefs.DeleteKey(AppStrings.LAST_SCREEN_KEY);
            }
            base.ChangeState(newState, isReverse);
        }

        private IEnumerator SetPlaceholders()
        {
            while (!emailInput.InputField.Initialized || !passwordInput.InputField.Initialized)
            {
                yield return new WaitForSeconds(0.2f);
            }
            emailInput.InputField.PlaceHolderText = LocalizationService.Instance.GetTextByKey("Email");
            passwordInput.InputField.PlaceHolderText = LocalizationService.Instance.GetTextByKey("Password");
        }

        public void Confirm_Click()
        {
            // Because of short-circuiting, the password is not validated when the email fails.
            if (emailInput.Validate() && passwordInput.Validate())
            {
                ConfirmAction(emailInput.InputField.GetText(), passwordInput.InputField.GetText());
                // The spinner stays on until HandleFailure or the next ChangeState hides it.
                spinner.SetActive(true);
            }
        }

        public void GoToLogIn_Click()
        {
            GoToLogInAction();
        }

        public void FacebookLogin_Click()
        {
            FacebookLoginAction();
        }

        /// <summary>
        /// A null model gets a generic localized error. Email errors are joined with newlines, so
        /// two errors become "first\nsecond"; ErrorDescription is appended to whatever the email
        /// label already holds.
        /// </summary>
        private void HandleFailure(EmailPasswordFailureResponse model)
        {
            if (!this.gameObject.activeInHierarchy) return;

            spinner.SetActive(false);
            // The email label is shown on every failure, even when only password errors arrive.
            emailInput.validationErrorLabel.gameObject.SetActive(true);
            if(model == null)
            {
                emailInput.validationErrorLabel.text = LocalizationService.Instance.GetTextByKey("UnexpectedError");
                return;
            }

            if(model.EmailErrors != null && model.EmailErrors.Any())
            {
                emailInput.validationErrorLabel.text = string.Join("\n", model.EmailErrors);
            }

            if(model.PasswordErrors != null && model.PasswordErrors.Any())
            {
                passwordInput.validationErrorLabel.text = string.Join("\n", model.PasswordErrors);
            }

            if(model.ErrorDescription != null)
            {
                emailInput.validationErrorLabel.text += model.ErrorDescription;
            }
        }
    }
}
