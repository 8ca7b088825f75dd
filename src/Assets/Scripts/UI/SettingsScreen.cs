/*
 * Settings screen: shows the app version and wires its buttons to callbacks set by the caller.
 * Logout goes through a confirmation popup first, the contact button opens an external page, and
 * the subscriptions button is hidden whenever the profile already has a subscription, checked on
 * every navigation.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Popups;
using Assets.Scripts.UI.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class SettingsScreen : BaseScreen
    {
        [SerializeField]
        private Text deviceModel;
        [SerializeField]
        private Button logoutButton;
		[SerializeField]
		private Button subscriptionsButton;
		[SerializeField]
		private Button chatButton;
		[SerializeField]
		private Button confirmLogoutButton;
		[SerializeField]
		private Button cancelLogoutButton;
		[SerializeField]
		private GameObject confirmationPopup;
        [SerializeField]
        private Button freshchatButton;

        public Action Logout { get; set; }
		public Action ShowSubscriptions { get; set; }
		public Action ShowChat { get; set; }

		private void Start()
        {
            this.deviceModel.text = "App Version: " + Application.version;
			// Logout runs only from the popup's confirm button, after which the popup closes.
			this.confirmLogoutButton.onClick.AddListener(() => { this.Logout(); this.confirmationPopup.SetActive(false); });
			this.subscriptionsButton.onClick.AddListener(() => { this.ShowSubscriptions(); });
			this.chatButton.onClick.AddListener(() => { this.ShowChat(); });
			this.logoutButton.onClick.AddListener(() => { this.confirmationPopup.SetActive(true); });
			this.cancelLogoutButton.onClick.AddListener(() => { this.confirmationPopup.SetActive(false); });
            // Opens a fixed contact page in the external browser.
            this.freshchatButton.onClick.AddListener(() =>
            {
                Application.OpenURL("http://qa2.example/contact");
            });
        }
        protected override void OnNavigationComplete()
        {
			// Checked on every navigation, so a subscription gained since the last visit hides the
			// button.
			subscriptionsButton.gameObject.SetActive(!SharedContent.Instance.UserProfile.HasSubscription);
            base.OnNavigationComplete();
        }
    }
}
