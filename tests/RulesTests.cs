/*
 * Covers the rules the sign-in and sign-up steps depend on: the text validators' error messages,
 * what happens when the server rejects a stored token, and how Navigator builds and replays its
 * history. The validator test runs without a TestApp and resets EngineLoop before and after
 * itself. The token test reuses one data folder across two app runs so the second starts from the
 * first's stored login.
 */
using System;
using System.Linq;
using Assets.Scripts.Common.Messages;
using Assets.Scripts.Common.Services.Navigation;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Utils;
using UniRx;
using UnityEngine;
using Xunit;

/// <summary>The rules the entry jobs rest on: validators, token expiry, history.</summary>
public class RulesTests
{
    [Fact]
    public void ValidatorsExplainWhatIsWrong()
    {
        EngineLoop.Reset();
        new GameObject("texts").AddComponent<LocalizationService>();
        var field = new GameObject("field").AddComponent<CustomInputField>();
        // Sets the text before Init so the validator sees the current value, and returns "ok" or
        // the message it wrote to the error label.
        string Check(ITextValidator validator, string text)
        {
            field.InputField.SetText(text);
            validator.Init(field);
            return validator.IsTextValid() ? "ok" : field.validationErrorLabel.text;
        }

        Assert.Equal("ok", Check(new EmailTextValidator(), "ann.lee@mail.example.com"));
        // The domain has no dot, so the format check fails.
        Assert.Equal("Invalid format", Check(new EmailTextValidator(), "ann@example"));
        Assert.Equal("Enter your email", Check(new EmailTextValidator(), ""));
        Assert.Equal("Length must be from 4 to 30 characters", Check(new LengthTextValidator(4, 30), "abc"));
        Assert.Equal("ok", Check(new NameTextValidator(), "Anna Maria"));
        Assert.Equal("Invalid format", Check(new NameTextValidator(), "Ann-2"));
        Assert.Equal("Length must be from 2 to 30 characters", Check(new NameTextValidator(), "A"));
        // Removes the objects made here so they cannot reach later tests.
        EngineLoop.Reset();
    }

    [Fact]
    public void ARejectedTokenEndsTheSession()
    {
        string data;
        using (var app = new TestApp(1))
        {
            EntryTests.SignUp(app, EntryTests.NewEmail());
            app.UntilScreen("UserNameScreen");
            data = app.DataPath;
        }
        // The server no longer knows the (unexpired) access token.
        var auth = Newtonsoft.Json.Linq.JObject.Parse(PlayerPrefs.GetString("authInfo"));
        // Only the access token is changed, so the stored login still looks valid until the server
        // refuses it.
        auth["access_token"] = "revoked";
        PlayerPrefs.SetString("authInfo", auth.ToString());
        // Passing the same data path makes the new app start from the edited login.
        using (var app = new TestApp(1, data))
        {
            app.Until(() => app.Toasts.Contains("Your session has ended. Please log in again."), "the logout");
            app.UntilScreen("SignInScreen");
            // Ending the session deletes the stored login.
            Assert.False(PlayerPrefs.HasKey("authInfo"));
        }
    }

    [Fact]
    public void NavigatorKeepsHistoryAsAsked()
    {
        using (var app = new TestApp(1))
        {
            var shown = new System.Collections.Generic.List<Type>();
            // Records the type of each screen shown, in order, for the check at the end.
            MessageBroker.Default.Receive<CurrentScreenMessage>().Subscribe(m => shown.Add(m.Payload));
            var navigator = Navigator.Instance;
            Assert.True(navigator.IsHistoryEmpty);

            navigator.GoTo(new NavigationArgs(typeof(LoginScreen), true, false));
            // Sent with false in the second argument, so this screen stays out of history.
            navigator.GoTo(new NavigationArgs(typeof(ResetPasswordScreen), false, false));
            navigator.GoTo(new NavigationArgs(typeof(UserNameScreen), true, false));
            // The last screen is stored under a name with a lower-case first letter.
            Assert.Equal("userNameScreen", PlayerPrefs.GetString("LastScreen"));

            // The screen left by a request with addToHistory false is skipped on the way back.
            navigator.GoBack();
            Assert.Equal("ResetPasswordScreen", app.Screen);
            navigator.GoBack();
            Assert.Equal("SignInScreen", app.Screen);
            Assert.True(navigator.IsHistoryEmpty);
            navigator.GoBack();
            // Going back with empty history leaves the current screen in place.
            Assert.Equal("SignInScreen", app.Screen);

            // ClearHistory returns the navigator, so a screen can be added in the same statement.
            navigator.ClearHistory().AddToHistory(typeof(LoginScreen));
            Assert.False(navigator.IsHistoryEmpty);
            Assert.Equal(new[] { typeof(LoginScreen), typeof(ResetPasswordScreen), typeof(UserNameScreen), typeof(ResetPasswordScreen), typeof(SignInScreen) }, shown);

            // A hidden screen goes inactive once its hide has played.
            app.Step(30);
            // Thirty frames, 1.5 s on the frame clock, let the hide finish.
            Assert.False(app.Shown("userNameScreen"));
        }
    }
}
