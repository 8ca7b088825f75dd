/*
 * Starts the app from a fresh state or from a saved data folder and drives its entry screens:
 * sign-up, log in, password reset, the social login and both onboarding flows. The integer given
 * to TestApp names the onboarding flow, 1 step by step and 2 on one form. Registered makes
 * accounts through the API, while SignUp, PickPlace, OnboardStepByStep and FillPersonForm are
 * reused by other test classes to reach the dashboard or fill forms. NewEmail keeps every address
 * unique within and across runs.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services.API;
using Newtonsoft.Json.Linq;
using UniRx;
using UnityEngine;
using Xunit;

/// <summary>Launch, sign-up, log-in, Facebook, password reset and onboarding, from the start.</summary>
public class EntryTests
{
    /// <summary>
    /// Two calls in the same tick would share a tick count; the counter, pre-incremented so the
    /// first address ends in -1, separates calls within a run, and the ticks separate runs.
    /// </summary>
    private static int count;
    public static string NewEmail() => "user" + DateTime.UtcNow.Ticks + "-" + ++count + "@example.com";

    /// <summary>An account signed up earlier (through the backend, as another run of the app would).</summary>
    public static string Registered()
    {
        // Posts a form, not JSON, with both password fields set to secret123, the password SignUp
        // uses by default and Person logs in with.
        var email = NewEmail();
        MatchTests.Api(null, System.Net.Http.HttpMethod.Post, "/api/rest-auth/registration/", null, new System.Net.Http.FormUrlEncodedContent(
            new System.Collections.Generic.Dictionary<string, string> { ["email"] = email, ["password1"] = "secret123", ["password2"] = "secret123" }));
        return email;
    }

    public static void SignUp(TestApp app, string email, string password = "secret123")
    {
        // Confirm_Click is called rather than a button clicked; callers wait for the next screen
        // themselves.
        app.Do("type signInScreen/emailInput " + email);
        app.Do("type signInScreen/passwordInput " + password);
        app.Do("call signInScreen SignInScreen.Confirm_Click");
    }

    public static void PickPlace(TestApp app, string screen, string input, string place)
    {
        app.Do("type " + screen + "/placeInputField " + input);
        // A prefix such as "Par" brings predictions; the item whose text equals the full place,
        // such as "Paris, France", is clicked, and First throws if none matches. The wait after
        // checks that the input took the chosen text, then 30 steps pass.
        app.Until(() => app.Find(screen + "/autocompleteValuesContainer").transform.childCount > 0, "place predictions");
        var item = app.Find(screen + "/autocompleteValuesContainer").transform.Cast<Transform>()
            .First(t => t.GetComponentsInChildren<UnityEngine.UI.Text>().Any(x => x.text == place));
        item.GetComponentsInChildren<UnityEngine.UI.Button>().Single().OnPointerClick(null);
        app.Until(() => app.Input(screen + "/placeInputField") == place, "the place");
        app.Step(30);
    }

    /// <summary>Onboarding flow 1 step by step, from sign-up to the dashboard.</summary>
    public static void OnboardStepByStep(TestApp app, string email)
    {
        SignUp(app, email);
        app.UntilScreen("UserNameScreen");
        app.Do("type userNameScreen/firstNameInput Ann");
        app.Do("call userNameScreen UserNameScreen.Next_Click");
        app.UntilScreen("UserGenderScreen");
        app.Do("toggle userGenderScreen/femaleToggle");
        app.Do("call userGenderScreen UserGenderScreen.Next_Click");
        app.UntilScreen("UserBirtdateScreen");
        // The picked year, month and day give the Taurus sign asserted below and, with no birth
        // time entered, the noon time OnboardingStepByStepEndsOnTheDashboard expects.
        app.Do("click yearsContainer/1990");
        app.Do("click monthsContainer/May");
        app.Do("click daysContainer/04");
        app.Step(20);
        app.Do("call userBirtdateScreen UserBirtdateScreen.Next_Click");
        app.UntilScreen("UserSignScreen");
        Assert.Equal("Taurus", app.Text("userSignScreen/signNameLabel"));
        // Next before the screen's own three seconds are up: it goes on once.
        app.Do("call userSignScreen UserSignScreen.Next_Click");
        app.UntilScreen("UserBirthtimeScreen");
        app.Do("call userBirthtimeScreen UserBirthtimeScreen.Next_Click true");
        app.UntilScreen("UserBirthPlaceScreen");
        PickPlace(app, "userBirthPlaceScreen", "Par", "Paris, France");
        app.Do("call userBirthPlaceScreen UserBirthPlaceScreen.Next_Click");
        app.UntilScreen("UserPhotoScreen");
        app.Do("call userPhotoScreen UserPhotoScreen.Skip_Click");
        app.UntilScreen("MatchingScreen");
    }

    [Fact]
    public void LaunchShowsSignUpThenASavedSessionGoesOnWhereItStopped()
    {
        string data;
        // The first app signs up and stops at the name screen; its DataPath is kept past disposal
        // so the second app, given the same folder, starts from the saved prefs.
        using (var app = new TestApp(3))
        {
            Assert.Equal("SignInScreen", app.Screen);
            SignUp(app, NewEmail());
            app.UntilScreen("UserNameScreen");
            data = app.DataPath;
        }

        // The saved token has expired: the session refreshes it before loading the profile.
        var auth = JObject.Parse(File.ReadAllText(Path.Combine(data, "playerprefs.json")))["authInfo"].ToString();
        var expired = JObject.Parse(auth);
        expired["ExpireDateUTC"] = DateTime.UtcNow.AddMinutes(-1);
        PlayerPrefs.SetString("authInfo", expired.ToString());
        using (var app = new TestApp(3, data))
        {
            app.UntilScreen("UserNameScreen");
            Assert.NotEqual(expired["access_token"].ToString(), APIService.Instance.AuthInfo.AccessToken);
            Assert.True(APIService.Instance.AuthInfo.ExpireDateUTC > DateTime.UtcNow);
        }
    }

    [Fact]
    public void SignUpShowsFieldErrorsThenStartsOnboardingByFlow()
    {
        using (var app = new TestApp(1))
        {
            // The malformed address is rejected on the client, so its error is read at once
            // without waiting.
            SignUp(app, "not-an-email", "ab");
            Assert.Equal("Invalid format", app.Text("signInScreen/emailInput/validationErrorLabel"));
            // The client takes 5 letters; the server asks for 8.
            SignUp(app, NewEmail(), "abcde");
            app.Until(() => app.Text("signInScreen/passwordInput/validationErrorLabel").Contains("too short"), "the server's password error");
            SignUp(app, NewEmail());
            app.UntilScreen("UserNameScreen");
        }
    }

    [Fact]
    public void LogInShowsTheServersErrorThenLogsIn()
    {
        var email = Registered();
        using (var app = new TestApp(1))
        {
            app.Do("call signInScreen SignInScreen.GoToLogIn_Click");
            app.UntilScreen("LoginScreen");
            app.Do("type logInScreen/emailInput " + email);
            app.Do("type logInScreen/passwordInput wrongpass");
            // The refused login goes no further (no profile is asked for) and its request ends cleanly.
            var errors = new System.Collections.Generic.List<Exception>();
            APIService.Instance.ErrorCatched += errors.Add;
            var log = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(log);
            try
            {
                app.Do("call logInScreen LoginScreen.Confirm_Click");
                app.Until(() => app.Text("logInScreen/emailInput/validationErrorLabel") == "Invalid credentials given.", "the login error");
                app.Step(10);
            }
            finally { Console.SetError(stderr); }
            Assert.Empty(errors);
            Assert.DoesNotContain("Exception", log.ToString());
            app.Do("type logInScreen/passwordInput secret123");
            app.Do("call logInScreen LoginScreen.Confirm_Click");
            app.UntilScreen("UserNameScreen");
        }
    }

    [Fact]
    public void FacebookLogInMakesTheAccountAndStartsOnboarding()
    {
        // An account name taken from the clock makes each run a new account, so the login ends on
        // the first onboarding screen.
        Environment.SetEnvironmentVariable("FACEBOOK_STANDIN_ACCOUNT", "fb" + DateTime.UtcNow.Ticks);
        using (var app = new TestApp(1))
        {
            app.Step(30);
            app.Do("call signInScreen SignInScreen.FacebookLogin_Click");
            app.UntilScreen("UserNameScreen");
            Assert.EndsWith("@facebook.example", SharedContent.Instance.UserProfile.Email);
        }
    }

    [Fact]
    public void ResetPasswordAnswersKnownAndUnknownEmails()
    {
        var email = Registered();
        using (var app = new TestApp(1))
        {
            app.Do("call signInScreen SignInScreen.GoToLogIn_Click");
            app.Do("call logInScreen LoginScreen.GoToResetPassword_Click");
            app.UntilScreen("ResetPasswordScreen");
            app.Do("type resetPasswordScreen/emailInputField nobody@example.com");
            app.Do("call resetPasswordScreen ResetPasswordScreen.ResetPassword_Click");
            // The unknown address is reported as a toast rather than on the input field.
            app.Until(() => app.Toasts.Any(t => t.Contains("no user registered")), "the unknown-email error");
            // Back, and in again once the screen has gone: it takes input anew.
            app.Do("call Services Navigator.GoBack");
            app.Step(30);
            app.Do("call logInScreen LoginScreen.GoToResetPassword_Click");
            app.Do("type resetPasswordScreen/emailInputField " + email);
            app.Do("call resetPasswordScreen ResetPasswordScreen.ResetPassword_Click");
            app.Until(() => app.Shown("resetPasswordScreen/doneButton"), "the done state");
        }
    }

    [Fact]
    public void OnboardingStepByStepEndsOnTheDashboard()
    {
        using (var app = new TestApp(1))
        {
            var downbar = UnityEngine.Object.FindObjectOfType<Assets.Scripts.UI.Downbar>();
            Assert.NotEqual(Assets.Scripts.UI.Utils.Enums.ScreenStates.Visible, downbar.CurrentState);
            var shown = new System.Collections.Generic.List<Type>();
            // Every CurrentScreenMessage payload is recorded; Assert.Single with a value checks
            // that UserBirthtimeScreen appears exactly once, which shows the early Next_Click on
            // the sign screen does not advance twice.
            MessageBroker.Default.Receive<Assets.Scripts.Common.Messages.CurrentScreenMessage>().Subscribe(m => shown.Add(m.Payload));
            OnboardStepByStep(app, NewEmail());
            Assert.Single(shown, typeof(Assets.Scripts.UI.UserBirthtimeScreen));
            // The down bar follows the screens: hidden during onboarding, shown on the dashboard.
            Assert.Equal(Assets.Scripts.UI.Utils.Enums.ScreenStates.Visible, downbar.CurrentState);
            var profile = SharedContent.Instance.UserProfile;
            Assert.Equal("Paris, France", profile.PlaceName);
            // The picked year, month and day come back with the time set to 12:00, as no time was
            // entered.
            Assert.Equal(new DateTime(1990, 5, 4, 12, 0, 0), profile.DateOfBirth);
        }
    }

    /// <summary>Fills the add-person form: names, gender, date (time stays off), place.</summary>
    public static void FillPersonForm(TestApp app, string first, string last, string genderToggle, string year)
    {
        // Month and day are fixed, so the two people differ only in names, gender and year; 20
        // steps pass before the place is typed.
        app.Do("type addPersonManuallyScreen/firstNameInput " + first);
        app.Do("type addPersonManuallyScreen/lastNameInput " + last);
        app.Do("toggle addPersonManuallyScreen/" + genderToggle);
        app.Do("click addPersonManuallyScreen/yearsContainer/" + year);
        app.Do("click addPersonManuallyScreen/monthsContainer/July");
        app.Do("click addPersonManuallyScreen/daysContainer/15");
        app.Step(20);
        PickPlace(app, "addPersonManuallyScreen", "Mum", "Mumbai, India");
    }

    [Fact]
    public void OnboardingOnOneFormThenTheSecondPersonMeetsTheSubscriptionGate()
    {
        using (var app = new TestApp(2))
        {
            SignUp(app, NewEmail());
            app.UntilScreen("AddPersonManuallyScreen");
            Assert.Equal("Your data", app.Text("addPersonManuallyScreen/screenTitleLabel"));
            FillPersonForm(app, "Ann", "Lee", "femaleToggle", "1991");
            app.Do("call addPersonManuallyScreen AddPersonManuallyScreen.Save_Click");
            app.UntilScreen("RegistrationV2MidScreen");
            Assert.Equal("Mumbai, India", SharedContent.Instance.UserProfile.PlaceName);
            // The profile the server sent back holds the half-hour offset.
            Assert.Equal(5.5f, SharedContent.Instance.UserProfile.UtcOffset);

            app.Do("call registrationV2MidScreen RegistrationV2MidScreen.Next_Click");
            // The same screen serves the second person; its title changes to the partner's, and 30
            // steps pass before the form is filled again.
            app.Until(() => app.Text("addPersonManuallyScreen/screenTitleLabel") == "Your partner's data", "the second person's form");
            app.Step(30);
            FillPersonForm(app, "Bob", "Stone", "maleToggle", "1989");
            app.Do("call addPersonManuallyScreen AddPersonManuallyScreen.Save_Click");
            app.Until(() => app.Shown("buySubscriptionScreen/subscriptionButton"), "the buy screen");
            Assert.Equal("Then $39.99 per month", app.Text("buySubscriptionScreen/priceLabel"));

            // The store refuses the purchase as unpaid: the screen stays, the form takes input again.
            app.Do("click buySubscriptionScreen/subscriptionButton");
            app.Until(() => app.Find("addPersonManuallyScreen/nextButton").GetComponent<UnityEngine.UI.Button>().interactable, "the refusal");
            // The screen name is read at once after the next button becomes interactable, so the
            // refusal must leave AddPersonManuallyScreen current, and no matching may be stored.
            Assert.Equal("AddPersonManuallyScreen", app.Screen);
            Assert.Empty(Assets.Scripts.Common.SharedContent.Instance.UsersMatchings);

            // Paid (a test's own call), the couple's chart is built, then the first match shows.
            app.Do("call addPersonManuallyScreen AddPersonManuallyScreen.Save_Click");
            app.Until(() => app.Shown("buySubscriptionScreen/subscriptionButton"), "the buy screen again");
            UnityEngine.Purchasing.StandInStore.PayNextPurchase();
            app.Do("click buySubscriptionScreen/subscriptionButton");
            app.UntilScreen("BuildingSynastryDemoScreen");
            app.UntilScreen("MatchingWithPersonScreen");
            // GoBack from the first match must land on MatchingScreen, the dashboard.
            app.Do("call Services Navigator.GoBack");
            app.UntilScreen("MatchingScreen");
        }
    }
}
