/*
 * Covers finding other users, the subscription gate on their reports, and chat, against the
 * backend API and ChatServer. Person makes another account through the API, logs in with the
 * shared password and fills its profile; OpenFoundPersonPaying and OpenChatWith build on it to
 * reach a paid report and then a channel. Names carry a suffix from the clock so each run sees
 * only the people it made. Filters, messages, paging and read markers are then driven by clicks,
 * scroll positions and ChatServer calls made as the other user.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Assets.Scripts.Common;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Chat;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Matching;
using SendBird;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>Find friends, the subscription gate, chat from a match, the chat list.</summary>
public class ChatTests
{
    /// <summary>Another user of the app, made through the backend as that user's app would.</summary>
    public static (long Id, string Token) Person(string name, int gender, int year, double lat, double lon)
    {
        // Registered signs up with secret123, which is why the token request sends that password;
        // the profile call then sets name, gender, birth date and place and marks the account as a
        // chat member. Returns the id from the profile response with the access token.
        var email = EntryTests.Registered();
        var token = MatchTests.Api(null, HttpMethod.Post, "/api/auth/token/", null, new StringContent(
            "{\"grant_type\":\"password\",\"username\":\"" + email + "\",\"password\":\"secret123\"}", Encoding.UTF8, "application/json"))["access_token"].ToString();
        // FormattableString.Invariant writes the coordinates with a dot whatever the machine's
        // culture, so 48.8 stays 48.8 and the JSON stays valid; doubled braces are literal JSON
        // braces, and the birth time is fixed at 09:00 on 1 June of the given year.
        var profile = MatchTests.Api(null, HttpMethod.Put, "/api/rest-auth/user/", token, new StringContent(FormattableString.Invariant(
            $"{{\"first_name\":\"{name}\",\"gender\":{gender},\"date_of_birth\":\"{year}-06-01T09:00:00\",\"birth_latitude\":{lat},\"birth_longitude\":{lon},\"birth_utcoffset\":1,\"is_chat_member\":true}}"),
            Encoding.UTF8, "application/json"));
        return ((long)profile["id"], token);
    }

    private static FindFriendsListItem[] Found(TestApp app) => app.Find("findFriendsScreen").GetComponentsInChildren<FindFriendsListItem>();

    /// <summary>From the dashboard to a found person's report, paying to reveal it.</summary>
    public static void OpenFoundPersonPaying(TestApp app, string name)
    {
        app.Do("call matchingScreen MatchingScreen.InviteFriends_Click");
        app.UntilScreen("FindFriendsScreen");
        // StartsWith is used because the shown first name carries the clock suffix after the given
        // name; the row is looked up again on the next line and its single button opens the
        // report.
        app.Until(() => Found(app).Any(f => f.GetComponentsInChildren<Text>().Any(t => t.text.StartsWith(name))), name);
        Found(app).First(f => f.GetComponentsInChildren<Text>().Any(t => t.text.StartsWith(name))).GetComponentsInChildren<Button>().Single().OnPointerClick(null);
        app.UntilScreen("MatchingWithPersonScreen");
        app.Do("click matchingWithPersonScreen/subscribeButton");
        app.Until(() => app.Shown("buySubscriptionScreen/subscriptionButton"), "the buy screen");
        // Called before the click so this one purchase is paid; without it the store refuses, as
        // elsewhere, and the report stays hidden.
        StandInStore.PayNextPurchase();
        app.Do("click buySubscriptionScreen/subscriptionButton");
        app.Until(() => app.Shown("matchingWithPersonScreen/natalMap"), "the revealed report");
    }

    /// <summary>A chat started from the report of a found person (a chat member), paid to reveal.</summary>
    private static (string Friend, string Channel) OpenChatWith(TestApp app, string name, int year)
    {
        // Substring(10) of the tick count keeps its trailing, fastest-changing digits, so the
        // account name is unique, while UpdateUserInfoAs gives the chat user the plain name;
        // gender 1 and 48.8, 2.3 are the values that put Hal in the default list.
        var friend = Person(name + DateTime.UtcNow.Ticks.ToString().Substring(10), 1, year, 48.8, 2.3).Id.ToString();
        ChatServer.UpdateUserInfoAs(friend, name, "");
        OpenFoundPersonPaying(app, name);
        app.Do("click matchingWithPersonScreen/startChatButton");
        app.UntilScreen("ChannelScreen");
        // Single expects exactly one channel for the new friend: the one startChatButton has just
        // opened.
        return (friend, ChatServer.ChannelsOf(friend).Single());
    }

    [Fact]
    public void FindFriendsFiltersPeopleAndGatesTheirReports()
    {
        // Each of the other three differs from Hal in one thing: Ivy in gender, Jon in birth year,
        // Kim in place (52.5, 13.4 is later listed under Germany), so only Hal may fit the default
        // filter.
        var suffix = DateTime.UtcNow.Ticks.ToString().Substring(10);
        Person("Hal" + suffix, 1, 2000, 48.8, 2.3);
        Person("Ivy" + suffix, 2, 2000, 48.8, 2.3);
        Person("Jon" + suffix, 1, 1970, 48.8, 2.3);
        Person("Kim" + suffix, 1, 2000, 52.5, 13.4);
        using (var app = MatchTests.Dashboard())
        {
            app.Do("call matchingScreen MatchingScreen.InviteFriends_Click");
            app.UntilScreen("FindFriendsScreen");
            // Matching on name plus this run's suffix ignores people with the same names made by
            // other runs.
            bool Listed(string name) => Found(app).Any(f => f.GetComponentsInChildren<Text>().Any(t => t.text.StartsWith(name + suffix)));
            app.Until(() => Listed("Hal"), "the men aged 22-30 in France");
            Assert.False(Listed("Ivy") || Listed("Jon") || Listed("Kim"));

            // Ages 25-40 applied; the panel opened again, changed and left by a tap outside keeps them.
            app.Do("toggle findFriendsScreen/ageFilterPanelToggle");
            var ages = app.Find("findFriendsScreen/agesRangeSlider").GetComponent<RangeSlider>();
            ages.SelectedMaxValue = 40;
            ages.SelectedMinValue = 25;
            app.Do("click findFriendsScreen/applyAgeFilterButton");
            app.Do("toggle findFriendsScreen/ageFilterPanelToggle");
            ages.SelectedMinValue = 30;
            app.Do("click findFriendsScreen/ageFilterPanelBlocker");
            Assert.Equal("Age: 25 - 40", app.Text("findFriendsScreen/agesLabel"));
            app.Until(() => Listed("Hal") && !app.Shown("findFriendsScreen/spinner"), "the men aged 25-40");

            var genders = app.Find("findFriendsScreen/gendersDropdown").GetComponent<Dropdown>();
            genders.value = 1;
            app.Until(() => Listed("Ivy") && !Listed("Hal"), "the women");
            // A change of mind while the men load: the list follows the last choice.
            genders.value = 0;
            genders.value = 1;
            // The spinner hiding marks both loads as finished, so the assertion after it sees the
            // final state of the list.
            app.Until(() => !app.Shown("findFriendsScreen/spinner"), "the list");
            Assert.True(Listed("Ivy") && !Listed("Hal"));

            app.Find("findFriendsScreen/gendersDropdown").GetComponent<Dropdown>().value = 0;
            app.Until(() => Listed("Hal"), "the men again");
            var countries = app.Find("findFriendsScreen/countriesDropdown").GetComponent<Dropdown>();
            countries.value = countries.options.FindIndex(o => o.text == "Germany");
            app.Until(() => Listed("Kim") && !Listed("Hal"), "the men in Germany");

            // Without a subscription the report opens with its opponent hidden; the buy screen is
            // behind its subscribe button, and the store refuses the purchase.
            Found(app).First().GetComponentsInChildren<Button>().Single().OnPointerClick(null);
            app.UntilScreen("MatchingWithPersonScreen");
            Assert.True(app.Shown("matchingWithPersonScreen/subscribeSection/subscribeButton"));
            Assert.False(app.Shown("matchingWithPersonScreen/natalMap"));
            app.Do("click matchingWithPersonScreen/subscribeButton");
            app.Until(() => app.Shown("buySubscriptionScreen/subscriptionButton"), "the buy screen");
            app.Do("click buySubscriptionScreen/subscriptionButton");
            app.Until(() => !app.Shown("buySubscriptionScreen"), "the refusal");
            Assert.False(app.Shown("matchingWithPersonScreen/natalMap"));
        }
    }

    [Fact]
    public void AChatStartsFromAMatchAndCarriesMessagesBothWays()
    {
        using (var app = MatchTests.Dashboard())
        {
            var (friend, channel) = OpenChatWith(app, "Lou", 2001);

            // Two steps pass between typing and sending; after sending, the input field must read
            // empty.
            app.Do("type channelScreen/messageInputField Hello there");
            app.Step(2);
            app.Do("click channelScreen/sendButton");
            app.Until(() => app.Find("channelScreen/messagesContainer").GetComponentsInChildren<ChatTextMessage>().Length == 1, "my message");
            Assert.Equal("", app.Input("channelScreen/messageInputField"));

            // ChatServer acts as the friend: the typing flag must show typingStatusLabel, and the
            // reply brings the text messages to two.
            ChatServer.SetTypingAs(friend, channel, true);
            app.Until(() => app.Shown("channelScreen/typingStatusLabel"), "the typing state");
            ChatServer.SendAs(friend, channel, "Hi! How are you?");
            app.Until(() => app.Find("channelScreen/messagesContainer").GetComponentsInChildren<ChatTextMessage>().Length == 2, "the reply");

            // GALLERY_IMAGE points at the file StandInImage writes; the gallery click must then
            // add exactly one image message.
            Environment.SetEnvironmentVariable("GALLERY_IMAGE", StandInImage());
            app.Do("click channelScreen/galleryButton");
            app.Until(() => app.Find("channelScreen/messagesContainer").GetComponentsInChildren<ChatImageMessage>().Length == 1, "the image");

            // A recent message of mine can be deleted after a long press.
            var mine = app.Find("channelScreen/messagesContainer").GetComponentsInChildren<ChatTextMessage>().First();
            UiDriver.Press(mine.gameObject, 0.6f);
            app.Step(15);
            mine.GetComponentsInChildren<Button>().First(b => b.name == "removeButton").OnPointerClick(null);
            app.Until(() => app.Find("channelScreen/messagesContainer").GetComponentsInChildren<ChatTextMessage>().Length == 1, "the deletion");

            // The chat list shows the channel with its last message; hiding it drops it from the list.
            MatchTests.OpenTab(app, 2);
            app.UntilScreen("ChatScreen");
            app.Until(() => app.Find("chatScreen/channelsContainer").GetComponentsInChildren<ChannelsListItem>().Length == 1, "the channel row");
            // Thirty steps pass on the chat list before the friend writes, so the new message
            // arrives while the list shows and the row counts one unread; the swipe exposes
            // removeChatButton.
            app.Step(30);
            ChatServer.SendAs(friend, channel, "Are you there?");
            app.Until(() => app.Find("chatScreen/channelsContainer").GetComponentsInChildren<Text>().Any(t => t.text == "1"), "the unread count");
            var row = app.Find("chatScreen/channelsContainer").GetComponentsInChildren<ChannelsListItem>().Single();
            UiDriver.Swipe(row.gameObject, true);
            row.GetComponentsInChildren<Button>().First(b => b.name == "removeChatButton").OnPointerClick(null);
            app.Until(() => app.Find("chatScreen/channelsContainer").GetComponentsInChildren<ChannelsListItem>().Length == 0, "the hidden channel");
        }
    }

    /// <summary>
    /// Writes the embedded bytes to a fixed file name in the temp folder, replacing any earlier
    /// copy, and returns that path for GALLERY_IMAGE.
    /// </summary>
    public static string StandInImage()
    {
        var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "stand-in-photo.png");
        System.IO.File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg=="));
        return path;
    }

    [Fact]
    public void AConversationFromTheListPagesBackAndShowsWhenItWasRead()
    {
        using (var app = MatchTests.Dashboard())
        {
            var (friend, channel) = OpenChatWith(app, "Mia", 2002);
            // Fifteen messages drive the paging: the channel first shows the newest 10, pulling
            // past the top (1 is the top of a normalized scroll) loads the other 5 for 15, and one
            // sent message makes 16.
            for (var i = 1; i <= 15; i++) ChatServer.SendAs(friend, channel, "message " + i);
            // She now goes by one letter, which her row and the conversation's avatar show whole.
            ChatServer.UpdateUserInfoAs(friend, "M", "");

            MatchTests.OpenTab(app, 2);
            app.Until(() => app.Shown("chatScreen/channelsContainer") && app.Find("chatScreen/channelsContainer").GetComponentsInChildren<ChannelsListItem>().Length == 1, "the channel row");
            // Instantiate names copies with "(Clone)", hence the row path; the one-letter name is
            // awaited in the row first, then in the avatar initials.
            app.Until(() => app.Text("chatScreen/channelsContainer/channelsListItem(Clone)/channelNameLabel") == "M", "the one-letter name");
            app.Do("click chatScreen/channelsContainer/channelsListItem(Clone)/clickHandler");
            app.UntilScreen("ChannelScreen");
            app.Until(() => app.Text("channelScreen/avatar/initialsLabel") == "M", "the one-letter initials");
            ChatTextMessage[] Messages() => app.Find("channelScreen/messagesContainer").GetComponentsInChildren<ChatTextMessage>();
            app.Until(() => Messages().Length == 10, "the newest page");
            var scroll = app.Find("channelScreen/messagesScroll").GetComponent<CustomScrollRect>();
            scroll.verticalNormalizedPosition = 1.05f;
            scroll.OnEndDrag(null);
            app.Until(() => Messages().Length == 15, "the older page");

            app.Do("type channelScreen/messageInputField Read this?");
            app.Do("click channelScreen/sendButton");
            app.Until(() => Messages().Length == 16, "my message");
            MatchTests.OpenTab(app, 2);
            // After sending, the row shows receivedMarker; readMarker appears only once ChatServer
            // marks the channel read as the friend.
            app.Until(() => app.Shown("chatScreen/channelsContainer/channelsListItem(Clone)/receivedMarker"), "the sent state");
            ChatServer.MarkReadAs(friend, channel);
            app.Until(() => app.Shown("chatScreen/channelsContainer/channelsListItem(Clone)/readMarker"), "the read state");
        }
    }

    [Fact]
    public void FindFriendsLoadsMoreWhenPulledPastTheEnd()
    {
        // 103 people are three more than a first page of 100, and their coordinates put them under
        // Japan.
        for (var i = 0; i < 103; i++) Person("Tokyoite", 1, 2000, 35.6, 139.6);
        using (var app = MatchTests.Dashboard())
        {
            app.Do("call matchingScreen MatchingScreen.InviteFriends_Click");
            app.UntilScreen("FindFriendsScreen");
            var countries = app.Find("findFriendsScreen/countriesDropdown").GetComponent<Dropdown>();
            // Waits for Japan among the options before FindIndex, which would otherwise return -1,
            // and for the first list to finish.
            app.Until(() => countries.options.Any(o => o.text == "Japan") && !app.Shown("findFriendsScreen/spinner"), "the countries and the first list");
            countries.value = countries.options.FindIndex(o => o.text == "Japan");
            app.Until(() => Found(app).Length == 100, "the first page");

            var scroll = app.Find("findFriendsScreen/findFriendsScroll");
            // 0 is the bottom of a normalized scroll, so -0.05 overshoots it; calling every
            // IEndDragHandler then ends the drag as a release would, and row index 100, the 101st,
            // must read "101".
            scroll.GetComponent<ScrollRect>().verticalNormalizedPosition = -0.05f;
            foreach (var handler in scroll.GetComponents<UnityEngine.EventSystems.IEndDragHandler>()) handler.OnEndDrag(null);
            app.Until(() => Found(app).Length >= 103, "the next page");
            Assert.Equal("101", Found(app)[100].GetComponentsInChildren<Text>().First().text);
        }
    }
}
