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
        var app = new TestApp(1);
        EntryTests.OnboardStepByStep(app, email ?? EntryTests.NewEmail());
        app.Step(40);
        return app;
    }

    /// <summary>Another account's request made straight to the backend, as its own app would.</summary>
    public static JObject Api(TestApp app, HttpMethod method, string path, string token, HttpContent body = null)
    {
        using (var client = new HttpClient())
        {
            var request = new HttpRequestMessage(method, TestApp.Backend(1) + path) { Content = body };
            if (token != null) request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
            var text = client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
            return text.StartsWith("{") ? JObject.Parse(text) : new JObject();
        }
    }

    public static string MyToken() => APIService.Instance.AuthInfo.AccessToken;

    /// <summary>Makes a match with a person's data, as the add-person form does.</summary>
    public static void MatchWith(TestApp app, string name, int year) => Api(app, HttpMethod.Post, "/api/v1/astrochart/synastry/calculate/", MyToken(),
        new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["second_year"] = year.ToString(), ["second_month"] = "3", ["second_day"] = "9", ["second_hour"] = "8", ["second_minute"] = "0",
            ["second_seconds"] = "0", ["second_timezone"] = "1", ["second_latitude"] = "52.5", ["second_longitude"] = "13.4",
            ["first_name"] = name, ["last_name"] = "Test", ["gender"] = "1", ["birth_place_name"] = "Berlin, Germany", ["sign"] = "Pisces",
        }));

    public static MatchingListItem[] Rows() => UnityEngine.Object.FindObjectsOfType<MatchingListItem>();

    public static void OpenTab(TestApp app, int tab)
    {
        UnityEngine.Object.FindObjectOfType<Downbar>().OnTab_Click(tab);
        app.Step(5);
    }

    [Fact]
    public void DashboardListPagesSearchesSortsAndShowsBanners()
    {
        using (var app = Dashboard())
        {
            for (var i = 0; i < 12; i++) MatchWith(app, "Bob" + i, 1980 + i);
            OpenTab(app, 0);
            app.Until(() => Rows().Length == 10, "the first page");
            var scroll = app.Find("matchingScreen/rootScroll").GetComponent<CustomScrollRect>();
            scroll.verticalNormalizedPosition = -0.05f;
            scroll.OnEndDrag(new PointerEventData(EventSystem.current));
            app.Until(() => Rows().Length == 12, "the next page");

            app.Do("call matchingScreen MatchingScreen.ToggleSearchInputField");
            app.Do("type matchingScreen/searchInputField bob1");
            Assert.Equal(3, Rows().Length);
            app.Do("type matchingScreen/searchInputField");

            app.Do("call matchingScreen MatchingScreen.SortItems 0");
            var places = Rows().Select(r => r.transform.GetSiblingIndex()).ToArray();
            Assert.Equal(12, places.Distinct().Count());
            app.Until(() => app.Find("matchingScreen/celebretiesBannerScroll").GetComponentsInChildren<CelebretiesBundle>().Length == 2, "the celebrity banners");
        }
    }
}
