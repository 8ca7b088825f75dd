/*
 * Walks the celebrity tab: of two listed bundles the priced one stops at the subscription gate,
 * and the free one is matched, after which it moves from the main list to the matched-earlier
 * list, whose matches and details are then opened. Bundle picks a bundle by its model's Name
 * inside a given screen, so one helper serves both lists. Every count is waited on with Until,
 * because items load after their screen shows.
 */
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Matching;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Celebrity bundles: browse, members, match, earlier matches, a match's details.</summary>
public class CelebrityTests
{
    /// <summary>
    /// First throws when no bundle has that name, so a call made before the list has loaded fails
    /// instead of returning null.
    /// </summary>
    private static CelebretiesBundle Bundle(TestApp app, string screen, string name) =>
        app.Find(screen).GetComponentsInChildren<CelebretiesBundle>().First(b => b.BundleModel.Name == name);

    [Fact]
    public void BundlesAreBrowsedMatchedAndTheirMatchesOpened()
    {
        using (var app = MatchTests.Dashboard())
        {
            MatchTests.OpenTab(app, 3);
            app.UntilScreen("CelebretiesScreen");
            app.Until(() => app.Find("celebretiesScreen").GetComponentsInChildren<CelebretiesBundle>().Length == 2, "the bundles");

            // The priced bundle is behind the gate; the store refuses the purchase.
            Bundle(app, "celebretiesScreen", "Artists").GetComponent<Button>().OnPointerClick(null);
            // Waits for the three members as well as the popup, so MatchAll runs on a fully filled
            // popup.
            app.Until(() => app.Shown("bundleDetailsPopup") && app.Find("bundleDetailsPopup").GetComponentsInChildren<CelebrityInBundleItem>().Length == 3, "the members");
            app.Do("call bundleDetailsPopup BundleDetailsPopup.MatchAll");
            app.Until(() => app.Shown("buySubscriptionScreen/subscriptionButton"), "the gate");
            app.Do("click buySubscriptionScreen/subscriptionButton");
            app.Until(() => !app.Shown("buySubscriptionScreen"), "the refusal");
            app.Do("call bundleDetailsPopup BundleDetailsPopup.Close");

            // The free one matches at once: the calculation, then the matched list.
            Bundle(app, "celebretiesScreen", "Scientists").GetComponent<Button>().OnPointerClick(null);
            app.Until(() => app.Shown("bundleDetailsPopup") && app.Find("bundleDetailsPopup").GetComponentsInChildren<CelebrityInBundleItem>().Length == 3, "the free bundle's members");
            app.Do("call bundleDetailsPopup BundleDetailsPopup.MatchAll");
            app.UntilScreen("CelebsMatchingCalculationScreen");
            app.Until(() => app.Find("celebsMatchingCalculationScreen").GetComponentsInChildren<CelebrityInCalculation>().Length == 3, "the calculation");
            app.UntilScreen("MatchedCelebsListScreen");
            app.Until(() => app.Find("matchedCelebsListScreen").GetComponentsInChildren<MatchingListItem>().Length == 3, "the matched list");

            // Earlier matched bundles, and a celebrity match's details.
            MatchTests.OpenTab(app, 3);
            // Of the two bundles only Artists remains in the main list, and the matched-earlier
            // list holds just the bundle matched above.
            app.Until(() => app.Find("celebretiesScreen").GetComponentsInChildren<CelebretiesBundle>().Length == 1, "the unmatched bundle only");
            app.Do("click celebretiesScreen/matchedEarlierButton");
            app.UntilScreen("MatchedEarlierCelebretiesScreen");
            app.Until(() => app.Find("matchedCelebretiesScreen").GetComponentsInChildren<CelebretiesBundle>().Length == 1, "the earlier bundle");
            Bundle(app, "matchedCelebretiesScreen", "Scientists").GetComponent<Button>().OnPointerClick(null);
            app.UntilScreen("MatchedCelebsListScreen");
            app.Until(() => app.Find("matchedCelebsListScreen").GetComponentsInChildren<MatchingListItem>().Length == 3, "the bundle's matches");
            app.Find("matchedCelebsListScreen").GetComponentsInChildren<MatchingListItem>()[0].GetComponent<Button>().OnPointerClick(null);
            app.UntilScreen("MatchedCelebsDetailsScreen");
            app.Until(() => app.Find("matchedCelebsDetailsScreen/contentContainer").GetComponentsInChildren<MatchingAspect>().Length > 0, "the celebrity synastry");
            // Checked once the aspects have appeared; the three toggles correspond to the bundle's
            // three members.
            Assert.Equal(3, app.Find("matchedCelebsDetailsScreen/celebsContainer").GetComponentsInChildren<CelebToggle>().Length);
        }
    }
}
