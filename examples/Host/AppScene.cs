// The start's scene root, built in code the way the scene file would build it: the services, the
// inactive "services" object that ScreensManager switches on, then the canvas with ScreensManager,
// whose screens start hidden (shouldHideOnStart) as in the scene.
using System.Linq;
using System.Reflection;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services;
using Assets.Scripts.Common.Services.API;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.ChatService;
using Assets.Scripts.Common.Services.Facebook;
using Assets.Scripts.Common.Services.IAP;
using Assets.Scripts.Common.Services.Navigation;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Matching;
using UnityEngine;

public static class AppScene
{
    public static ScreensManager Build()
    {
        var root = new GameObject("Services");
        root.AddComponent<LocalizationService>();
        root.AddComponent<SharedContent>();
        root.AddComponent<Navigator>();
        root.AddComponent<APIService>();
        root.AddComponent<ChatService>();

        var services = new GameObject("services");
        services.SetActive(false);
        services.AddComponent<FacebookService>();
        services.AddComponent<FirebaseService>();
        services.AddComponent<IAPService>();
        services.AddComponent<GalleryService>();
        services.AddComponent<NativeShare>();

        var canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<UnityEngine.UI.CanvasScaler>();
        canvas.SetActive(false);
        canvas.AddComponent<ToastManager>();
        var screensManager = new GameObject("ScreensManager");
        screensManager.transform.SetParent(canvas.transform);
        var manager = screensManager.AddComponent<ScreensManager>();
        var hideOnStart = typeof(BaseScreen).GetField("shouldHideOnStart", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (var screen in canvas.GetComponentsInChildren<BaseScreen>(true))
        {
            hideOnStart.SetValue(screen, true);
        }
        canvas.SetActive(true);
        // The buy screen, not a navigated screen, starts hidden; it shows itself when needed. So do
        // the confirmation popups.
        var buyScreen = UnityEngine.Object.FindObjectOfType<BuySubscriptionScreen>();
        buyScreen.Hide();
        Field<GameObject>(buyScreen, "popup").SetActive(false);
        Field<GameObject>(canvas.GetComponentsInChildren<SettingsScreen>(true).Single(), "confirmationPopup").SetActive(false);
        // The match-requests banner holds three avatars.
        var banner = canvas.GetComponentsInChildren<MatchingRequestsBaner>(true).Single();
        typeof(MatchingRequestsBaner).GetField("avatars", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(banner,
            Enumerable.Range(0, 3).Select(i => NewChild(banner.transform, "avatar" + i).AddComponent<UserAvatar>()).ToArray());
        // Objects whose code shows or hides their parent sit in a section of their own.
        Nest(canvas.GetComponentsInChildren<MatchingRequestsBaner>(true).Single(), "newRequestsAmountLabel", "newRequestsBadge");
        Nest(canvas.GetComponentsInChildren<MatchingWithPersonScreen>(true).Single(), "subscribeButton", "subscribeSection");
        // The horoscope screen's sign toggles (named by sign) and period toggles (day, week, month).
        var horoscope = canvas.GetComponentsInChildren<HoroscopeDetailsScreen>(true).Single();
        AddToggles(horoscope, "signsGroup", SharedContent.Instance.Signs.Select(x => x.SignName), horoscope.OnSign_Click);
        AddToggles(horoscope, "periodsGroup", new[] { "day", "week", "month" }, horoscope.OnPeriod_Click);
        // An aspect row's slider runs over the score's 0-100, and its label reads the slider's start.
        foreach (var screen in new Component[] { canvas.GetComponentsInChildren<MatchingWithPersonScreen>(true).Single(), canvas.GetComponentsInChildren<MatchedCelebsDetailsScreen>(true).Single() })
        {
            var aspect = Field<MatchingAspect>(screen, "aspectPrefab");
            Field<UnityEngine.UI.Slider>(aspect, "scoreSlider").maxValue = 100;
            Field<UnityEngine.UI.Text>(aspect, "scoreLabel").text = "0%";
        }
        // A list's load-more label sits in the list, after its items.
        foreach (var list in new Component[] { canvas.GetComponentsInChildren<BundleDetailsPopup>(true).Single(), canvas.GetComponentsInChildren<MatchedCelebsListScreen>(true).Single() })
        {
            Field<UnityEngine.UI.Text>(list, "scrollLabel").transform.SetParent(Field<RectTransform>(list, list is BundleDetailsPopup ? "itemsContainer" : "container"), false);
        }
        // Find friends' genders, in the order of the API's gender numbers (option 0 is gender 1).
        Field<UnityEngine.UI.Dropdown>(canvas.GetComponentsInChildren<FindFriendsScreen>(true).Single(), "gendersDropdown").options
            .AddRange(new[] { UserGender.Male, UserGender.Female }.Select(g => new UnityEngine.UI.Dropdown.OptionData(g.ToString())));
        return manager;
    }

    private static void AddToggles(Component owner, string groupField, System.Collections.Generic.IEnumerable<string> names, System.Action onPicked)
    {
        var group = Field<UnityEngine.UI.ToggleGroup>(owner, groupField);
        foreach (var name in names)
        {
            var toggle = NewChild(group.transform, name).AddComponent<UnityEngine.UI.Toggle>();
            toggle.group = group;
            toggle.onValueChanged.AddListener(isOn => { if (isOn) onPicked(); });
        }
    }

    private static T Field<T>(Component owner, string field) =>
        (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

    private static void Nest(Component owner, string field, string section)
    {
        var child = Field<Component>(owner, field).transform;
        var holder = NewChild(child.parent, section).transform;
        child.SetParent(holder, false);
    }

    private static GameObject NewChild(Transform parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent, false);
        return child;
    }
}
