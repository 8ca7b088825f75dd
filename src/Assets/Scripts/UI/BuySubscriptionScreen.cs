/*
 * Shows a subscription purchase screen. Init stores the caller's success and cancel callbacks,
 * sets the button label and price for subscribed or trial users, then asks the IAP service for its
 * products and picks the weekly or monthly subscription by the user's registration flow. The
 * screen is brought forward and activated only once that product is found; otherwise Init invokes
 * the confirm-cancel button's click event. Start wires the buttons, and the back button either
 * opens a confirmation popup or goes straight to that cancel handler, as Init's withConfirm
 * decides. Buy sets the IAP service's result callback before starting a purchase, so the outcome
 * reaches onSuccess or onCancel.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services.IAP;
using DG.Tweening;
using RSG;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class BuySubscriptionScreen : MonoBehaviour
    {
#pragma warning disable 0649
        [SerializeField] private Button subscriptionButton;
        [SerializeField] private Text subscriptionButtonLabel;
        
        [SerializeField] private RectTransform screenTitle;
        [SerializeField] private GameObject spinner;
        [SerializeField] private RectTransform descriptionAndTermsScroll;
        [SerializeField] private Button termsButton;
        [SerializeField] private Button privacyButton;
        [SerializeField] private Button restorePurchasesButton;
        [SerializeField] private Button backButton;
        /// <summary>
        /// Height in canvas units left for the other elements on non-Android platforms; the
        /// description scroll gets the canvas height minus this, e.g. a canvas 1920 high and a
        /// value of 700 give a 1220-high scroll.
        /// </summary>
        [SerializeField] private long nonFreeScreenHeight;
        [SerializeField] private Text priceLabel;
        [SerializeField] private Text termsLabel;

        [Header("PopUp")]
        [SerializeField] private GameObject popup;
        [SerializeField] private Button confirmCancelationButton;
        [SerializeField] private Text cancelationLabel;
#pragma warning restore 0649

        private Action onSuccess;
        private Action onCancel;
        /// <summary>
        /// Set by Init: when true, back opens the popup and the cancel waits for its confirm
        /// button; when false, back cancels at once.
        /// </summary>
        private bool withConfirmCancel;
        private readonly string termsText = "Payment will be charged to iTunes Account at confirmation of purchase\n\nSubscription automatically renews unless auto-renew is turned off at least 24-hours before the end of the current period\n\nThis subscription automatically renews for ${0} a {1} after the 3-day free trial. You can cancel anytime.\n\nAccount will be charged for renewal within 24-hours prior to the end of the current period, and identify the cost of the renewal\n\nSubscriptions may be managed by the user and auto-renewal may be turned off by going to the user’s Account Settings after purchase\n\nAny unused portion of a free trial period, if offered, will be forfeited when the user purchases a subscription to that publication, where applicable";
        /// <summary>
        /// Filled with the cost and the period word chosen in Init, e.g. 9.99 and "week" give "Then
        /// $9.99 per week".
        /// </summary>
        private readonly string priceText = "Then ${0} per {1}";

        private void Start()
        {
            // On Android the description/terms scroll and the restore button are hidden, and the
            // title is moved to y = -200 by a zero-length tween, so it moves at once.
            if (Application.platform == RuntimePlatform.Android)
            {
                descriptionAndTermsScroll.gameObject.SetActive(false);
                screenTitle.DOAnchorPosY(-200f, 0f).Play();
                restorePurchasesButton.gameObject.SetActive(false);
            }
            else
            {
                // Elsewhere the scroll's height is set from the first Canvas found, keeping its
                // width.
                var canvasHeight = FindObjectOfType<Canvas>().GetComponent<RectTransform>().rect.height;
                descriptionAndTermsScroll.sizeDelta = new Vector2(descriptionAndTermsScroll.sizeDelta.x, canvasHeight - nonFreeScreenHeight);
            }
            termsButton.onClick.AddListener(() => Application.OpenURL("https://app.example/en/terms/"));
            privacyButton.onClick.AddListener(() => Application.OpenURL("https://app.example/en/privacy-policy/"));
            restorePurchasesButton.onClick.AddListener(() => IAPService.Instance.RestorePurchases());
            backButton.onClick.AddListener(() =>
            {
                if (withConfirmCancel)
                    popup.SetActive(true);
                else
                    confirmCancelationButton.onClick.Invoke();
            });

            // A confirmed cancel runs the caller's onCancel, closes the popup and hides the
            // screen; the back button without confirmation and a missing product both end here
            // through Invoke.
            confirmCancelationButton.onClick.AddListener(() =>
            {
                onCancel();
                popup.SetActive(false);
                Hide();
            });
        }

        private void OnDestroy()
        {
            termsButton.onClick.RemoveAllListeners();
            privacyButton.onClick.RemoveAllListeners();
            restorePurchasesButton.onClick.RemoveAllListeners();
            confirmCancelationButton.onClick.RemoveAllListeners();
            backButton.onClick.RemoveAllListeners();
            confirmCancelationButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// A user who already has a subscription gets a disabled button with the subscribed label
        /// and no price line; the rest get the trial label.
        /// </summary>
        public void Init(string cancelationMessage, Action onScs, Action onCncl, bool hasSubscription = false, bool withConfirm = true)
        {
            onSuccess = onScs;
            onCancel = onCncl;
            withConfirmCancel = withConfirm;
            subscriptionButtonLabel.text = hasSubscription ? LocalizationService.Instance.GetTextByKey("IAP_Button_SubscribedCaseMessage") 
                                                               : LocalizationService.Instance.GetTextByKey("IAP_Button_3DaysTrialMessage");
            subscriptionButton.interactable = !hasSubscription;
            priceLabel.gameObject.SetActive(!hasSubscription);

            cancelationLabel.text = cancelationMessage;

            // The spinner stays on until the chosen product is found in the store list.
            spinner.SetActive(true);

            IAPService.Instance.GetProducts()
            .Then(products =>
            {
                Product subscription;
                float cost;
                string timeWord;

                // A registration flow of 3 or more selects the weekly key and a shown price of
                // 9.99; lower values select the monthly key and 39.99. The price text comes from
                // these constants, not from the store product.
                if (SharedContent.Instance.UserProfile.RegistrationFlow >= 3)
                {
                    subscription = products.FirstOrDefault(x => x.definition.type == ProductType.Subscription && x.definition.id == IAPService.Instance.WeekSubscriptionKey);
                    cost = 9.99f;
                    timeWord = "week";
                }
                else
                {
                    subscription = products.FirstOrDefault(x => x.definition.type == ProductType.Subscription && x.definition.id == IAPService.Instance.MonthSubscriptionKey);
                    cost = 39.99f;
                    timeWord = "month";
                }
                priceLabel.text = string.Format(priceText, cost, timeWord);

                // Cleared on each product answer so repeated Init calls leave a single buy
                // handler.
                subscriptionButton.onClick.RemoveAllListeners();
                if (subscription != null)
                {
                    spinner.SetActive(false);
                    subscriptionButton.onClick.AddListener(() => Buy(subscription.definition.id));
                }
                else
                {
                    ToastManager.Instance.ShowToast(LocalizationService.Instance.GetTextByKey("UnexpectedError"));
                    // If the product is not in the store list, the screen cancels through the same
                    // path as the back button, and stays hidden.
                    confirmCancelationButton.onClick.Invoke();
                    return;
                }

                // Moved last among its siblings so it draws above them, and activated only after
                // the product is known.
                transform.SetAsLastSibling();
                gameObject.SetActive(true);
            })
            .Catch(e =>
            {
                // On failure only a toast is shown, with the error message put into the localized
                // text.
                ToastManager.Instance.ShowToast(string.Format(LocalizationService.Instance.GetTextByKey("IAP_GetProductsFailedMessage"), e.Message));
            });
        }

        private void Buy(string prodId)
        {
            // The result callback is set before BuyProductID so the answer to this purchase comes
            // here. A failed purchase calls onCancel and leaves the screen open; a success calls
            // onSuccess, switches the label to the subscribed text and hides the screen.
            IAPService.Instance.PurchaseResultAction = isSuccess =>
            {
                if (!isSuccess)
                {
                    onCancel();
                    return;
                }

                onSuccess();
                subscriptionButtonLabel.text = LocalizationService.Instance.GetTextByKey("IAP_Button_SubscribedCaseMessage");
                Hide();
            };
            IAPService.Instance.BuyProductID(prodId);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
