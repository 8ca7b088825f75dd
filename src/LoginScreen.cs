/*
 * Email and password login screen. Start adds validators, waits for the fields before setting
 * localized placeholders, and listens for wrong-credential messages. Confirm_Click passes the
 * validated values to ConfirmAction and shows the spinner until ChangeState or HandleFailure hides
 * it. Facebook login and password reset are passed on to the caller's actions.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Events;
using Assets.Scripts.Common.Messages;
using Assets.Scripts.Common.Services.API.Models.Responses;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;

public class LoginScreen : BaseScreen
{
	[SerializeField] private CustomInputField emailInput;
	[SerializeField] private CustomInputField passwordInput;
	[SerializeField] private Button nextButton;
	[SerializeField] private GameObject spinner;

	public System.Action<string, string> ConfirmAction { get; set; }
	public System.Action GoToResetPasswordAction { get; set; }
	public System.Action FacebookLoginAction { get; set; }

	private void Start ()
	{
		emailInput.AddValidator(new EmailTextValidator());
		passwordInput.AddValidator(new LengthTextValidator(4, 30));

		StartCoroutine(SetPlaceholders());

		// The subscription ends when the screen is destroyed; while it lives, HandleFailure checks
		// whether the screen is active before touching the UI.
		MessageBroker.Default.Receive<WrongCredentialsMessage>()
		             .Subscribe(mes => HandleFailure(mes.Payload))
		             .AddTo(this);
	}

	public override void ChangeState (Assets.Scripts.UI.Utils.Enums.ScreenStates newState, bool isReverse = false)
	{
		spinner.SetActive(false);
		// Every state change clears the password field and hides the spinner before the base
		// transition, so a returning screen starts without a stale password or a running spinner.
		passwordInput.InputField.SetText(string.Empty);
		
		base.ChangeState(newState, isReverse);
	}

	IEnumerator SetPlaceholders ()
	{
		// The loop exits once both fields are initialized.
		while (!emailInput.InputField.Initialized || !passwordInput.InputField.Initialized)
		{
			yield return new WaitForSeconds(0.2f);
		}
		
		emailInput.InputField.PlaceHolderText = LocalizationService.Instance.GetTextByKey("Email");
		passwordInput.InputField.PlaceHolderText = LocalizationService.Instance.GetTextByKey("Password");
	}

	public void Confirm_Click ()
	{
		// && stops at the first failure, so the password is validated only when the email passes.
		if (emailInput.Validate() && passwordInput.Validate())
		{
			ConfirmAction(emailInput.InputField.GetText(), passwordInput.InputField.GetText());
			spinner.SetActive(true);
		}
	}

	public void FacebookLogin_Click ()
	{
		FacebookLoginAction();
	}

	public void HandleFailure (EmailPasswordFailureResponse model)
	{
		if (!gameObject.activeInHierarchy)
			return;
		
		spinner.SetActive(false);

		// The email error label also carries general errors, so it is shown for any failure, even
		// one that has only password errors.
		emailInput.validationErrorLabel.gameObject.SetActive(true);
		
		if (model == null)
		{
			emailInput.validationErrorLabel.text = LocalizationService.Instance.GetTextByKey("UnexpectedError");
			return;
		}

		if (model.EmailErrors != null
		    && model.EmailErrors.Any())
		{
			emailInput.validationErrorLabel.text = string.Join("\n", model.EmailErrors);
		}

		if (model.PasswordErrors != null
		    && model.PasswordErrors.Any())
		{
			passwordInput.validationErrorLabel.gameObject.SetActive(true);
			passwordInput.validationErrorLabel.text = string.Join("\n", model.PasswordErrors);
		}

		// This check runs last, so a server error description replaces any email error text set
		// above. For example, EmailErrors ["taken"] together with a description shows only the
		// description.
		if (model.ErrorDescription != null)
		{
			emailInput.validationErrorLabel.text = model.ErrorDescription;
		}
	}

	public void GoToResetPassword_Click ()
	{
		GoToResetPasswordAction();
	}
}
