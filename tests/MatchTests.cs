/*
 * Drives the matching dashboard end to end. Each test builds an onboarded account through
 * Dashboard and seeds or reads server state with Api, which sends its own HTTP calls to the
 * backend the app uses. It then works the UI through TestApp frames and commands. The pattern
 * throughout is to act, then run frames with Until until the expected rows, screens or server
 * counts appear, failing once TestApp's timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services.API;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Matching;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>Matches, requests and invites, from the dashboard.</summary>
public class MatchTests
{
    /// <summary>A new account onboarded to the dashboard.</summary>
    public static TestApp Dashboard(string email = null)
    {
        // Flow 1 selects which backend process the account's onboarding runs against; TestApp
        // starts one backend per flow and reuses it.
        var app = new TestApp(1);
        EntryTests.OnboardStepByStep(app, email ?? EntryTests.NewEmail());
        // Forty frames at 0.05 s each give two seconds of frame-clock time for the dashboard to
        // settle after onboarding.
        app.Step(40);
        return app;
    }

    /// <summary>Another account's request made straight to the backend, as its own app would.</summary>
    public static JObject Api(TestApp app, HttpMethod method, string path, string token, HttpContent body = null)
    {
        // Each call opens its own client and blocks on Result, so the server has answered before
        // the test goes on.
        using (var client = new HttpClient())
        {
            var request = new HttpRequestMessage(method, TestApp.Backend(1) + path) { Content = body };
            if (token != null) request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
            var text = client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
            // Only a body beginning with "{" is parsed, so a JSON array, an empty reply or an
            // error page all come back as an empty JObject.
            return text.StartsWith("{") ? JObject.Parse(text) : new JObject();
        }
    }

    /// <summary>
    /// The access token of the account signed in to the running app, so calls made with it act as
    /// that user.
    /// </summary>
    public static string MyToken() => APIService.Instance.AuthInfo.AccessToken;

    /// <summary>Makes a match with a person's data, as the add-person form does.</summary>
    public static void MatchWith(TestApp app, string name, int year) => Api(app, HttpMethod.Post, "/api/v1/astrochart/synastry/calculate/", MyToken(),
        new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["second_year"] = year.ToString(), ["second_month"] = "3", ["second_day"] = "9", ["second_hour"] = "8", ["second_minute"] = "0",
            ["second_seconds"] = "0", ["second_timezone"] = "1", ["second_latitude"] = "52.5", ["second_longitude"] = "13.4",
            ["first_name"] = name, ["last_name"] = "Test", ["gender"] = "1", ["birth_place_name"] = "Berlin, Germany", ["sign"] = "Pisces",
        }));

    /// <summary>
    /// FindObjectsOfType returns only active objects, so rows hidden by a search filter drop out of
    /// this count.
    /// </summary>
    public static MatchingListItem[] Rows() => UnityEngine.Object.FindObjectsOfType<MatchingListItem>();

    public static void OpenTab(TestApp app, int tab)
    {
        UnityEngine.Object.FindObjectOfType<Downbar>().OnTab_Click(tab);
        // Five frames let the tab switch start before the caller begins waiting.
        app.Step(5);
    }

    [Fact]
    public void DashboardListPagesSearchesSortsAndShowsBanners()
    {
        using (var app = Dashboard())
        {
            // Makes twelve matches, Bob0 born 1980 through Bob11 born 1991, which is more than the
            // ten rows of the first page.
            for (var i = 0; i < 12; i++) MatchWith(app, "Bob" + i, 1980 + i);
            OpenTab(app, 0);
            app.Until(() => Rows().Length == 10, "the first page");
            var scroll = app.Find("matchingScreen/rootScroll").GetComponent<CustomScrollRect>();
            // A position just below the bottom edge makes the drag end look like an overscroll,
            // and the list answers it by loading the rest.
            scroll.verticalNormalizedPosition = -0.05f;
            scroll.OnEndDrag(new PointerEventData(EventSystem.current));
            app.Until(() => Rows().Length == 12, "the next page");

            app.Do("call matchingScreen MatchingScreen.ToggleSearchInputField");
            app.Do("type matchingScreen/searchInputField bob1");
            // "bob1" matches Bob1, Bob10 and Bob11, giving three rows; the other nine go inactive
            // and are not counted.
            Assert.Equal(3, Rows().Length);
            // Typing with no text clears the field, so all twelve rows return before sorting.
            app.Do("type matchingScreen/searchInputField");

            app.Do("call matchingScreen MatchingScreen.SortItems 0");
            var places = Rows().Select(r => r.transform.GetSiblingIndex()).ToArray();
            // Only checks that sorting gave each of the twelve rows its own position; it checks no
            // particular order.
            Assert.Equal(12, places.Distinct().Count());
            app.Until(() => app.Find("matchingScreen/celebretiesBannerScroll").GetComponentsInChildren<CelebretiesBundle>().Length == 2, "the celebrity banners");
        }
    }

    [Fact]
    public void ListsLetGoOfTheirSpinnerWhenTheNetworkIsDown()
    {
        using (var app = Dashboard())
        {
            OpenTab(app, 3);
            app.Until(() => app.Find("celebretiesScreen").GetComponentsInChildren<CelebretiesBundle>().Length == 2, "the bundles");
            var online = Environment.GetEnvironmentVariable("UNITY_HOST_MAP");
            // Port 1 on loopback has no listener, so every request to the backend host fails; the
            // previous value is restored in finally.
            Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "backend.example=http://127.0.0.1:1");
            try
            {
                app.Find("celebretiesScreen").GetComponentsInChildren<CelebretiesBundle>().First().GetComponent<Button>().OnPointerClick(null);
                app.Until(() => app.Shown("bundleDetailsPopup"), "the bundle's members");
                // The spinner must go away after the failed load rather than stay up forever.
                app.Until(() => !app.Shown("bundleDetailsPopup/spinner"), "the members' failure");
                app.Do("call bundleDetailsPopup BundleDetailsPopup.Close");

                OpenTab(app, 0);
                app.UntilScreen("MatchingScreen");
                app.Until(() => !app.Shown("matchingScreen/spinner"), "the matches' failure");

                app.Do("call matchingScreen MatchingScreen.InviteFriends_Click");
                app.UntilScreen("FindFriendsScreen");
                app.Until(() => !app.Shown("findFriendsScreen/spinner"), "the countries' failure");
                // The failed loads surface as this generic toast.
                Assert.Contains("Something went wrong. Please try again.", app.Toasts);
            }
            finally { Environment.SetEnvironmentVariable("UNITY_HOST_MAP", online); }
        }
    }

    [Fact]
    public void AMatchOpensItsSynastryAndCanBeRemoved()
    {
        using (var app = Dashboard())
        {
            MatchWith(app, "Carl", 1985);
            MatchWith(app, "Dan", 1987);
            OpenTab(app, 0);
            // Both matches must be loaded before a row is picked by name.
            app.Until(() => Rows().Length == 2, "the list");

            // The row's UserName is tested against lower-case text, while the server record below
            // is matched on "Carl".
            Rows().First(r => r.UserName.Contains("carl")).GetComponent<Button>().OnPointerClick(null);
            app.UntilScreen("MatchingWithPersonScreen");
            app.Until(() => app.Shown("matchingWithPersonScreen/contentContainer") && app.Find("matchingWithPersonScreen/contentContainer").GetComponentsInChildren<MatchingAspect>().Length > 0, "the aspects");
            Assert.True(app.Shown("matchingWithPersonScreen/natalMap"));
            // The rows run best first, each showing its score.
            var best = Api(app, HttpMethod.Get, "/api/v1/match/", MyToken())["results"].First(m => m["raw_user"]["first_name"].ToString().Contains("Carl"))["synastry"]["texts"].Max(t => (int)t["score"]);
            // The first label named scoreLabel must show the highest text score with a percent
            // sign; with scores 40, 72 and 65 it reads "72%".
            Assert.Equal(best + "%", app.Find("matchingWithPersonScreen/contentContainer").GetComponentsInChildren<Text>().First(t => t.name == "scoreLabel").text);

            app.Do("call Services Navigator.GoBack");
            app.UntilScreen("MatchingScreen");
            var dan = Rows().First(r => r.UserName.Contains("dan"));
            // The swipe opens the row so that its remove button can be pressed.
            UiDriver.Swipe(dan.gameObject, true);
            dan.GetComponentsInChildren<Button>().First(b => b.name == "removeButton").OnPointerClick(null);
            // The row goes at once, before the server has answered, which is why the server count
            // below is polled.
            Assert.Single(Rows());
            app.Until(() => Api(app, HttpMethod.Get, "/api/v1/match/", MyToken())["count"].Value<int>() == 1, "the removal on the server");
        }
    }

    [Fact]
    public void AddingAPersonMeetsTheGateThenAPaidPurchaseMakesTheMatch()
    {
        using (var app = Dashboard())
        {
            app.Do("call matchingScreen MatchingScreen.Plus_Click");
            app.UntilScreen("AddPersonManuallyScreen");
            Assert.Equal("Add a person", app.Text("addPersonManuallyScreen/screenTitleLabel"));
            EntryTests.FillPersonForm(app, "Eve", "Stone", "femaleToggle", "1992");
            app.Do("call addPersonManuallyScreen AddPersonManuallyScreen.Save_Click");
            // With no subscription, saving the person leads to the buy screen instead of creating
            // the match.
            app.Until(() => app.Shown("buySubscriptionScreen/subscriptionButton"), "the buy screen");
            app.Do("click buySubscriptionScreen/subscriptionButton");
            app.Until(() => !app.Shown("buySubscriptionScreen"), "the refusal");
            // An unpaid purchase closes the buy screen and leaves the user on the form with its
            // data.
            Assert.Equal("AddPersonManuallyScreen", app.Screen);

            // A test's own call pays the next purchase; the server then finds the subscription.
            app.Do("call addPersonManuallyScreen AddPersonManuallyScreen.Save_Click");
            app.Until(() => app.Shown("buySubscriptionScreen/subscriptionButton"), "the buy screen again");
            // Arms the next purchase to succeed, so this click completes and the match is created.
            StandInStore.PayNextPurchase();
            app.Do("click buySubscriptionScreen/subscriptionButton");
            app.UntilScreen("MatchingWithPersonScreen");
            // Exactly one match exists, made by the paid attempt; the refused one created none.
            Assert.Equal(1, Api(app, HttpMethod.Get, "/api/v1/match/", MyToken())["count"].Value<int>());
        }
    }

    [Fact]
    public void MatchRequestsFromInvitesAreRejectedOrAccepted()
    {
        // Each invite creates another account through ChatTests.Person and posts the inviter's
        // uuid as JSON with that account's token; app is passed as null here.
        void invite(string name, string uuid) => Api(null, HttpMethod.Post, "/api/v1/match_request/new", ChatTests.Person(name, 0, 1991, 48.8, 2.3).Token,
            new StringContent("{\"id\":\"" + uuid + "\"}", System.Text.Encoding.UTF8, "application/json"));

        using (var app = Dashboard())
        {
            // The uuid is the last path segment of the invite URL, so ".../abc" gives "abc".
            var uuid = SharedContent.Instance.UserProfile.InviteUrl.Split('/').Last();
            invite("Fay", uuid);
            invite("Gus", uuid);
            // 120 frames are six seconds on the frame clock, time for the app to pick up the new
            // requests before the real-time wait.
            app.Step(120);
            app.Until(() => app.Shown("matchingScreen/matchingRequestsBaner"), "the requests banner");
            Assert.Equal("2", app.Text("matchingRequestsBaner/requestsAmountLabel"));
            app.Do("click matchingRequestsBaner/onClickHandler");
            app.Until(() => UnityEngine.Object.FindObjectsOfType<RequestListItem>().Length == 2, "the popup rows");

            var fay = UnityEngine.Object.FindObjectsOfType<RequestListItem>().First(r => r.RequestModel.Person.FirstName == "Fay");
            fay.GetComponentsInChildren<Button>().First(b => b.name == "rejectButton").OnPointerClick(null);
            // Rejecting removes Fay's row, leaving one.
            app.Until(() => UnityEngine.Object.FindObjectsOfType<RequestListItem>().Length == 1, "the rejection");

            var gus = UnityEngine.Object.FindObjectsOfType<RequestListItem>().Single();
            gus.GetComponentsInChildren<Button>().First(b => b.name == "acceptButton").OnPointerClick(null);
            // Accepting a request meets the same subscription gate as adding a person by hand.
            app.Until(() => app.Shown("buySubscriptionScreen/subscriptionButton"), "the gate");
            StandInStore.PayNextPurchase();
            app.Do("click buySubscriptionScreen/subscriptionButton");
            app.UntilScreen("MatchingWithPersonScreen");
            // The only match held locally is with the accepted sender.
            Assert.Equal("Gus", SharedContent.Instance.UsersMatchings.Single().Friend.FirstName);
        }
    }

    [Fact]
    public void AnInviteLinkSendsAMatchRequestForItsUser()
    {
        string uuid, inviter;
        using (var app = Dashboard())
        {
            uuid = SharedContent.Instance.UserProfile.InviteUrl.Split('/').Last();
            // The inviter's token is kept so the server can be asked after this app is gone.
            inviter = MyToken();
        }
        // No data path is passed, so this app starts in a fresh folder with no session from the
        // first account.
        using (var app = new TestApp(1))
        {
            // The app was opened from the inviter's link: the attribution arrives, as AppsFlyer's callback stores it.
            PlayerPrefs.SetString("AF_OPEN_ATTRIBUTION_DATA_KEY", "{\"link\":\"https://app.example/invite?user_uuid=" + uuid + "&pid=invite\"}");
            EntryTests.SignUp(app, EntryTests.NewEmail());
            app.UntilScreen("UserNameScreen");
            // The attribution key disappears once the app has used it to send the match request.
            app.Until(() => !PlayerPrefs.HasKey("AF_OPEN_ATTRIBUTION_DATA_KEY"), "the request");
        }
        // Counted with the inviter's token after the second app is disposed, so only the server's
        // state is checked.
        Assert.Equal(1, Api(null, HttpMethod.Get, "/api/v1/match_request/", inviter)["count"].Value<int>());
    }
}
