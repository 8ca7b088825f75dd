/*
 * Drives the running app through settings, the subscription buy screen, restore, log out and push
 * notifications, each test starting from MatchTests.Dashboard and disposing the app when its using
 * block ends. OpenSettings is the shared route to the settings screen, and Deliver hands
 * FirebaseMessaging a message with the payload keys the app reads. Each click waits on a screen or
 * a shown object first, so the order of Do and Until calls follows the app's own transitions.
 * Tapped pushes are checked as stored until their tab opens, and pushes arriving in front are
 * checked as banners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.UI.Utils;
using Firebase.Messaging;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Subscription and restore, settings, log out, and pushes.</summary>
public class AccountTests
{
    /// <summary>
    /// Goes through tab index 4 because the settings button lives on UserProfileScreen; callers may
    /// use settingsScreen objects only once SettingsScreen is current.
    /// </summary>
    private static void OpenSettings(TestApp app)
    {
        MatchTests.OpenTab(app, 4);
        app.UntilScreen("UserProfileScreen");
        app.Do("click userProfileScreen/settingsButton");
        app.UntilScreen("SettingsScreen");
    }

    [Fact]
    public void SettingsOfferTheSubscriptionChatContactAndLogOut()
    {
        using (var app = MatchTests.Dashboard())
        {
            OpenSettings(app);
            Assert.Equal("App Version: 1.0.0", app.Text("settingsScreen/deviceModel"));
            app.Do("click settingsScreen/freshchatButton");
            Assert.Equal("http://qa2.example/contact", Application.OpenedUrls.Last());

            // The subscription: the monthly product with its price; refused as unpaid; the cancel asks first.
            app.Do("click settingsScreen/subscriptionsButton");
            app.Until(() => app.Shown("buySubscriptionScreen/subscriptionButton"), "the buy screen");
            Assert.Equal("Then $39.99 per month", app.Text("buySubscriptionScreen/priceLabel"));
            Assert.Equal("Start your 3 free days", app.Text("buySubscriptionScreen/subscriptionButtonLabel"));
            // Reopening the buy screen after the refusal checks that it can be entered again once
            // a purchase has failed.
            app.Do("click buySubscriptionScreen/subscriptionButton");
            app.Until(() => !app.Shown("buySubscriptionScreen"), "the refusal");
            app.Do("click settingsScreen/subscriptionsButton");
            app.Until(() => app.Shown("buySubscriptionScreen/subscriptionButton"), "the buy screen again");
            // The popup is asserted without waiting, so it must appear on the back click itself;
            // likewise the buy screen must be gone right after the confirm.
            app.Do("click buySubscriptionScreen/backButton");
            Assert.True(app.Shown("buySubscriptionScreen/popup"));
            app.Do("click buySubscriptionScreen/confirmCancelationButton");
            Assert.False(app.Shown("buySubscriptionScreen"));

            app.Do("click settingsScreen/chatButton");
            app.UntilScreen("ChatScreen");
            app.Do("call Services Navigator.GoBack");
            app.UntilScreen("SettingsScreen");

            // Log out asks first, then goes back to sign-up with the session gone.
            app.Do("click settingsScreen/logoutButton");
            Assert.True(app.Shown("settingsScreen/confirmationPopup"));
            app.Do("click settingsScreen/confirmLogoutButton");
            app.UntilScreen("SignInScreen");
            // Both keys are checked: authInfo holds the session and LastScreen the screen to
            // resume at, so neither survives log out.
            Assert.False(PlayerPrefs.HasKey("authInfo"));
            Assert.False(PlayerPrefs.HasKey("LastScreen"));
        }
    }

    [Fact]
    public void RestoreOnAnApplePlatformFindsNothingToRestore()
    {
        // Set before the app is built so that it starts as an Apple platform and offers
        // restorePurchasesButton; the finally sets it to null, which removes the variable so later
        // tests in the process don't inherit it.
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", "IPhonePlayer");
        try
        {
            using (var app = MatchTests.Dashboard())
            {
                OpenSettings(app);
                app.Do("click settingsScreen/subscriptionsButton");
                app.Until(() => app.Shown("buySubscriptionScreen/restorePurchasesButton"), "the restore button");
                app.Do("click buySubscriptionScreen/restorePurchasesButton");
                app.Until(() => app.Toasts.Contains("Purchases restored"), "the restore's end");
                // Checked only after the end toast has arrived, so app.Toasts must keep earlier
                // toasts, not just the latest.
                Assert.Contains("Restoring purchases...", app.Toasts);
            }
        }
        finally { Environment.SetEnvironmentVariable("UNITY_PLATFORM", null); }
    }

    /// <summary>
    /// opened marks a push the user tapped, routed once its tab opens, as against one arriving
    /// while the app is in front, shown as a banner; payload_type carries the int as text, so 0
    /// becomes "0".
    /// </summary>
    private static void Deliver(bool opened, int type, string data) => FirebaseMessaging.Deliver(new FirebaseMessage
    {
        NotificationOpened = opened,
        Notification = new FirebaseNotification { Title = "Astro", Body = "Something for you" },
        Data = new Dictionary<string, string> { ["payload_type"] = type.ToString(), ["data"] = data },
    });

    [Fact]
    public void PushesOpenTheirScreensWhenTheMatchingTabOpens()
    {
        using (var app = MatchTests.Dashboard())
        {
            MatchTests.MatchWith(app, "Max", 1984);
            var match = MatchTests.Api(app, System.Net.Http.HttpMethod.Get, "/api/v1/match/", MatchTests.MyToken())["results"][0]["id"].ToString();

            Deliver(true, 0, match);
            // A tapped push waits in PlayerPrefs under push_payload until tab 0 opens; once
            // MatchingWithPersonScreen shows the key is gone, so the payload is acted on once.
            app.Until(() => PlayerPrefs.HasKey("push_payload"), "the stored push");
            MatchTests.OpenTab(app, 0);
            app.UntilScreen("MatchingWithPersonScreen");
            Assert.False(PlayerPrefs.HasKey("push_payload"));

            Deliver(true, 1, JsonConvert.SerializeObject(new { id = 2, horoscope_subject = "love", horoscope_type = "week" }));
            app.Step(2);
            MatchTests.OpenTab(app, 0);
            app.UntilScreen("HoroscopeDetailsScreen");

            Deliver(true, 2, "");
            app.Step(2);
            MatchTests.OpenTab(app, 0);
            app.UntilScreen("UserProfileScreen");
        }
    }

    [Fact]
    public void PushesInFrontShowBannersThatLeadOn()
    {
        using (var app = MatchTests.Dashboard())
        {
            MatchTests.OpenTab(app, 4);
            Deliver(false, 2, "");
            app.Until(() => UnityEngine.Object.FindObjectsOfType<InAppNotification>().Length == 1, "the banner");
            var banner = UnityEngine.Object.FindObjectsOfType<InAppNotification>().Single();
            Assert.Contains("Something for you", banner.GetComponentsInChildren<Text>().Select(t => t.text));
            banner.GetComponentsInChildren<Button>().Single().OnPointerClick(null);
            app.UntilScreen("UserProfileScreen");

            // This message has only a sendbird key, with no notification or payload_type, so its
            // banner is found by the sender name inside the JSON rather than by a notification
            // body.
            FirebaseMessaging.Deliver(new FirebaseMessage
            {
                Data = new Dictionary<string, string> { ["sendbird"] = "{\"message\":\"Hi there\",\"sender\":{\"id\":\"7\",\"name\":\"Ned\"},\"channel\":{\"Url\":\"x\"}}" },
            });
            app.Until(() => UnityEngine.Object.FindObjectsOfType<InAppNotification>().Any(n => n.GetComponentsInChildren<Text>().Any(t => t.text == "Ned")), "the chat banner");
            // Single relies on the first banner having gone after its click; after 100 steps on
            // ChatScreen no banner may remain.
            UnityEngine.Object.FindObjectsOfType<InAppNotification>().Single().GetComponentsInChildren<Button>().Single().OnPointerClick(null);
            app.UntilScreen("ChatScreen");
            app.Step(100);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<InAppNotification>());
        }
    }
}
