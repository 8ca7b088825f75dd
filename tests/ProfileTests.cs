/*
 * Checks the profile-side screens: the natal chart with its houses, planets, share and
 * presentation; the profile tab and its edit form down to what the server stores; horoscope
 * predictions by sign, period and paging; and the invite share. Shares are verified by reading the
 * Android bridge calls that AndroidJavaObject records, and links by Application.OpenedUrls. The
 * edit test changes process-wide settings (location variable, current culture) and puts them back
 * in a finally block so later tests start clean.
 */
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services.API;
using Assets.Scripts.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Natal chart, story, profile, its editing, horoscopes, sharing and partner links.</summary>
public class ProfileTests
{
    /// <summary>
    /// Finds the last recorded call that puts an EXTRA_TEXT extra, which holds the shared text;
    /// Last throws if nothing was shared.
    /// </summary>
    private static string LastShare() => AndroidJavaObject.Calls.Last(c => c.Contains("putExtra(android.content.Intent.EXTRA_TEXT"));

    [Fact]
    public void MyNatalChartShowsItsHousesSharesAndPlaysTheStory()
    {
        using (var app = MatchTests.Dashboard())
        {
            MatchTests.OpenTab(app, 1);
            app.UntilScreen("NatalMapScreen");
            app.Until(() => app.Find("natalMapScreen/container").GetComponentsInChildren<MyNatalChartHouseDescription>().Length == 12, "the houses");
            // One more second of frame-clock time lets the chart draw its planet images before
            // they are counted.
            app.Step(20);
            // Counts only images named by a known planet id, so other chart images are ignored;
            // ten planets are expected.
            Assert.Equal(10, app.Find("natalMapScreen/natalMap").GetComponentsInChildren<Image>().Count(i => SharedContent.Instance.Planets.Any(p => p.id == i.name)));

            app.Do("click natalMapScreen/shareButton");
            Assert.Contains(SharedContent.Instance.UserProfile.NatalChart.ShareUrl, LastShare());
            app.Do("click natalMapScreen/zodiacTouchButton");
            // The zodiac button opens the natal chart link, which is seen as the last URL the app
            // opened.
            Assert.Equal(SharedContent.Instance.UserProfile.TouchOnelinks.NatalChartLink, Application.OpenedUrls.Last());

            app.Do("call natalMapScreen NatalMapScreen.ShowPresentation_Click");
            // The presentation passes through the waiting screen before the slides.
            app.UntilScreen("WaitForNatalMapScreen");
            app.UntilScreen("PresentationScreen");
            // The true argument includes inactive slides, so all twelve are counted, not just the
            // one on show.
            Assert.Equal(12, app.Find("presentationScreen").GetComponentsInChildren<PresentationSlide>(true).Length);
        }
    }

    [Fact]
    public void TheProfileTabShowsMyDataAndTheEditIsSaved()
    {
        using (var app = MatchTests.Dashboard())
        {
            MatchTests.OpenTab(app, 4);
            app.UntilScreen("UserProfileScreen");
            // Trimmed, because the label may pad the name.
            Assert.Equal("Ann", app.Text("userProfileScreen/userNameLabel").Trim());
            app.Until(() => app.Find("userProfileScreen/horoscopeSubjectsContainer").GetComponentsInChildren<HoroscopeSubject>().Length == 3, "the horoscope tiles");
            // The preview keeps its rich-text bold tags.
            app.Until(() => app.Text("userProfileScreen/storyLabel").Contains("<b>The self.</b>"), "the story preview");
            app.Do("click userProfileScreen/couponButton");
            Assert.Equal(SharedContent.Instance.UserProfile.TouchOnelinks.ProfileLink, Application.OpenedUrls.Last());

            app.Do("click userProfileScreen/editProfileButton");
            app.UntilScreen("EditUserProfileScreen");
            app.Until(() => app.Input("editUserProfileScreen/placeInputField") == "Paris, France", "the stored place");
            // Born at noon (the time left unknown): the afternoon's half of the day.
            Assert.Equal("PM", app.Text("editUserProfileScreen/amPmLabel"));

            // The location button, with location off, says so and keeps the place; then located in
            // Berlin, on a device whose culture writes decimal commas.
            app.Do("click editUserProfileScreen/locationButton");
            // With no location available, pressing the button only shows this message.
            app.Until(() => app.Toasts.Contains("Location service is disabled"), "the location-off message");
            // The place already in the form is kept when locating fails.
            Assert.Equal("Paris, France", app.Input("editUserProfileScreen/placeInputField"));
            System.Environment.SetEnvironmentVariable("UNITY_LOCATION", "52.5,13.4");
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // German formatting writes decimals with commas, so the located place must still come
            // out as Berlin under that culture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                app.Do("click editUserProfileScreen/locationButton");
                app.Until(() => app.Input("editUserProfileScreen/placeInputField") == "Berlin, Germany", "the located place");
            }
            finally
            {
                // Both settings are process-wide, so they are restored even if the wait above
                // times out.
                System.Globalization.CultureInfo.CurrentCulture = culture;
                System.Environment.SetEnvironmentVariable("UNITY_LOCATION", null);
            }
            app.Do("type editUserProfileScreen/firstNameInput Anna");
            app.Do("toggle editUserProfileScreen/maleToggle");
            // Typing "Mum" into the place search and choosing "Mumbai, India" sets the new birth
            // place.
            EntryTests.PickPlace(app, "editUserProfileScreen", "Mum", "Mumbai, India");
            // The gallery pick returns the image at this path.
            System.Environment.SetEnvironmentVariable("GALLERY_IMAGE", ChatTests.StandInImage());
            app.Do("click editUserProfileScreen/openGalleryButton");
            // Five frames let the picked image reach the form before saving.
            app.Step(5);
            app.Do("call editUserProfileScreen EditUserProfileScreen.Save_Click");
            app.UntilScreen("UserProfileScreen");
            Assert.Equal("Anna", SharedContent.Instance.UserProfile.FirstName);
            // The avatar upload finishes after the save, so its URL is polled.
            app.Until(() => SharedContent.Instance.UserProfile.AvatarUrl != null, "the uploaded avatar");
            var stored = MatchTests.Api(app, System.Net.Http.HttpMethod.Get, "/api/rest-auth/user/", MatchTests.MyToken());
            Assert.Equal("Anna", stored["first_name"].ToString());
            // Gender 1 follows from the male toggle set above.
            Assert.Equal(1, (int)stored["gender"]);
            Assert.Equal("Mumbai, India", stored["birth_place_name"].ToString());
            // Mumbai is 5 h 30 min ahead of UTC, stored as 5.5 hours, which shows the offset
            // follows the new place.
            Assert.Equal(5.5, (double)stored["birth_utcoffset"]);
        }
    }

    [Fact]
    public void HoroscopePredictionsFollowSignPeriodAndPaging()
    {
        using (var app = MatchTests.Dashboard())
        {
            MatchTests.OpenTab(app, 4);
            app.Until(() => app.Shown("userProfileScreen/horoscopeSubjectsContainer") && app.Find("userProfileScreen/horoscopeSubjectsContainer").GetComponentsInChildren<HoroscopeSubject>().Length == 3, "the tiles");
            // The second of the three tiles opens the Taurus prediction.
            app.Find("userProfileScreen/horoscopeSubjectsContainer").GetComponentsInChildren<HoroscopeSubject>()[1].GetComponentsInChildren<Button>().Single().OnPointerClick(null);
            app.UntilScreen("HoroscopeDetailsScreen");
            app.Until(() => app.Text("horoscopeDetailsScreen/screenTitle") == "Taurus" && app.Text("horoscopeDetailsScreen/predictionLabel").Length > 20, "the prediction");
            var today = app.Text("horoscopeDetailsScreen/predictionLabel");

            app.Do("toggle horoscopeDetailsScreen/signsGroup/Leo");
            app.Until(() => app.Text("horoscopeDetailsScreen/screenTitle") == "Leo", "the other sign");
            app.Do("toggle horoscopeDetailsScreen/periodsGroup/month");
            // The month period shows a December prediction; the two calls below step back to
            // November and forward again.
            app.Until(() => app.Text("horoscopeDetailsScreen/dateLabel").StartsWith("December"), "the month");
            app.Do("call horoscopeDetailsScreen HoroscopeDetailsScreen.SwitchPrediction false");
            app.Until(() => app.Text("horoscopeDetailsScreen/dateLabel").StartsWith("November"), "the month before");
            app.Do("call horoscopeDetailsScreen HoroscopeDetailsScreen.SwitchPrediction true");
            app.Until(() => app.Text("horoscopeDetailsScreen/dateLabel").StartsWith("December"), "the month again");
            app.Do("call horoscopeDetailsScreen HoroscopeDetailsScreen.Share_Click");
            // The shared text carries a prediction share link.
            Assert.Contains("/share/prediction/", LastShare());
        }
    }

    [Fact]
    public void TheInviteLinkIsSharedThroughTheAndroidBridge()
    {
        using (var app = MatchTests.Dashboard())
        {
            app.Do("call matchingScreen MatchingScreen.Plus_Click");
            app.UntilScreen("AddPersonManuallyScreen");
            app.Do("click addPersonManuallyScreen/inviteFrindsButton");
            Assert.Contains(SharedContent.Instance.UserProfile.InviteUrl, LastShare());
            // The share ends by starting an activity on Unity's current activity, after the extras
            // are put.
            Assert.Contains("com.unity3d.player.UnityPlayer.currentActivity.startActivity(", AndroidJavaObject.Calls.Last());
        }
    }
}
