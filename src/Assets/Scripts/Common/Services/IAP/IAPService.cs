/*
 * Handles in-app subscriptions through Unity IAP as a single persistent service. Awake removes any
 * other IAPService object and keeps this one across scenes. Start registers a weekly and a monthly
 * subscription named from the app identifier and begins store initialization. The store answers
 * through the IStoreListener callbacks, and OnInitialized supplies the controller and extensions
 * that buying, restoring and product listing rely on. A completed purchase has its newest
 * validated receipt sent to the API, and PurchaseResultAction then reports whether a subscription
 * exists; a failed purchase reports false.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.Common.Services.API;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Assets.Scripts.Common.Services.IAP
{
    public class IAPService : MonoBehaviour, IStoreListener
    {
        private IStoreController storeController;
        private IExtensionProvider storeExtensionProvider;
        private ConfigurationBuilder builder;

        public string WeekSubscriptionKey { get; private set; }
        public string MonthSubscriptionKey { get; private set; }

        public Action<bool> PurchaseResultAction { get; set; }

        public static IAPService Instance { get; private set; }

        void Awake()
        {
            // Destroys the whole GameObject of every other IAPService, so the instance that wakes
            // last is the one that survives.
            FindObjectsOfType<IAPService>().Where(x => x.GetInstanceID() != GetInstanceID()).ToList()
                .ForEach(x => DestroyImmediate(x.gameObject));

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        void Start()
        {
            if (IsInitialized())
                return;

            // With the identifier com.example.app, the keys become
            // com.example.app.subscriptionweek.premium and com.example.app.subscription.premium.
            WeekSubscriptionKey = $"{Application.identifier}.subscriptionweek.premium";
            MonthSubscriptionKey = $"{Application.identifier}.subscription.premium";

            builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            builder.AddProduct(MonthSubscriptionKey, ProductType.Subscription);
            builder.AddProduct(WeekSubscriptionKey, ProductType.Subscription);
            // Initialization is asynchronous; the store later calls OnInitialized or
            // OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }

        public bool IsInitialized()
        {
            return storeController != null && storeExtensionProvider != null;
        }

        /// <summary>
        /// Needs OnInitialized to have run, since storeController is used without a check. An
        /// unknown or unavailable product shows a toast instead of starting a purchase.
        /// </summary>
        public void BuyProductID(string productId)
        {
            var product = storeController.products.WithID(productId);

            if (product != null && product.availableToPurchase)
                storeController.InitiatePurchase(product);
            else
                ToastManager.Instance.ShowToast(LocalizationService.Instance.GetTextByKey("IAP_BuyProductFailedMessage"));
        }

        public void RestorePurchases()
        {
            StartCoroutine(RestorePurchasesCoroutine());
        }

        /// <summary>
        /// Restoring is only attempted on iPhone and macOS players, through Apple's extension. The
        /// finishing toast shows whatever the restore result is. On other platforms the coroutine
        /// just yields once.
        /// </summary>
        IEnumerator RestorePurchasesCoroutine()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
            {
                ToastManager.Instance.ShowToast(LocalizationService.Instance.GetTextByKey("IAP_PurchaseRestoreMessage"));

                storeExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions(
                    (result) => {
                        ToastManager.Instance.ShowToast(LocalizationService.Instance.GetTextByKey("IAP_RestoreFinishedMessage"));
                    });
            }

            yield return null;
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            storeController = controller;
            storeExtensionProvider = extensions;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            ToastManager.Instance.ShowToast(string.Format(LocalizationService.Instance
                .GetTextByKey("IAP_InitFailedMessage"), error));
        }

        /// <summary>
        /// Returns Complete before the API answers, so the store treats the purchase as finished
        /// whatever the server call returns. PurchaseResultAction is invoked without a null check,
        /// so it must be set beforehand.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            APIService.Instance.SendPurchaseData(GetStoreSpecificReceipt(args.purchasedProduct.receipt))
                .Then(resp =>
                {
                    PurchaseResultAction.Invoke(resp.IsSubscriptionExist);
                });

            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Validates the receipt locally and builds an anonymous object for the API from the
        /// purchase with the latest date. Google receipts carry the store and the parsed receipt;
        /// Apple receipts also carry the raw payload under receipt. An empty receipt or an
        /// unrecognized receipt type yields an empty object.
        /// </summary>
        public object GetStoreSpecificReceipt(string receipt)
        {
            if (string.IsNullOrEmpty(receipt))
                return new { };

            var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
            var unifiedReceipt = Newtonsoft.Json.JsonConvert.DeserializeObject<UnifiedReceipt>(receipt);

            var lastPurchase =
                validator.Validate(receipt).OrderByDescending(x => x.purchaseDate).First();

            if (lastPurchase == null)
                return new { };

            if (lastPurchase is GooglePlayReceipt)
            {
                var lastReceipt = (GooglePlayReceipt)lastPurchase;

                return new
                {
                    Store = unifiedReceipt.Store,
                    TransactionDetail = new
                    {
                        Receipt = lastReceipt
                    }
                };
            }
            else if (lastPurchase is AppleInAppPurchaseReceipt)
            {
                var lastReceipt = (AppleInAppPurchaseReceipt)lastPurchase;

                return new
                {
                    Store = unifiedReceipt.Store,
                    TransactionDetail = new
                    {
                        Receipt = lastReceipt
                    },
                    receipt = unifiedReceipt.Payload
                };
            }
            else
                return new { };
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            print(failureReason);
            PurchaseResultAction.Invoke(false);
        }

        public RSG.IPromise<Product[]> GetProducts()
        {
            var promise = new RSG.Promise<Product[]>();
            StartCoroutine(GetProductsCoroutine(promise));

            return promise;
        }

        /// <summary>
        /// Retries UnityPurchasing.Initialize every 3 s until the store is ready. It then checks
        /// every 0.5 s, up to 100 times (about 50 s), for a non-empty product list, and resolves
        /// with whatever list exists at that point, which may be empty.
        /// </summary>
        IEnumerator GetProductsCoroutine(RSG.Promise<Product[]> promise)
        {
            var attempts = 100;
            // The same two WaitForSeconds objects are yielded on every pass, so no new one is
            // allocated per wait.
            WaitForSeconds waitOneSec = new WaitForSeconds(0.5f);
            WaitForSeconds wait3Sec = new WaitForSeconds(3f);

            while (!IsInitialized())
            {
                UnityPurchasing.Initialize(this, builder);
                yield return wait3Sec;
            }

            while (attempts > 0 && !storeController.products.all.Any())
            {
                attempts--;
                yield return waitOneSec;
            }

            try
            {
                var allProds = storeController.products.all;
                promise.Resolve(allProds);
            }
            catch (Exception ex)
            {
                // An exception still resolves the promise, with an empty array, and shows the
                // reason in a toast, so callers never see a rejection.
                promise.Resolve(new Product[0]);
                ToastManager.Instance.ShowToast(string.Format(LocalizationService.Instance
                    .GetTextByKey("IAP_GetProductsFailedMessage"), ex.Message));
            }
        }
    }
}
