/*
 * Acts as the app's central controller: it wires every screen, popup and the bottom bar together,
 * picks the first screen at startup and routes the user through onboarding, matching, celebrity
 * bundles, chat and subscriptions. Start assigns a callback to each screen, subscribes to
 * MessageBroker messages and then either shows sign-in or refreshes the stored session and passes
 * the fetched profile to CheckUserProfileForCompleteness, which picks the next onboarding step or
 * the dashboard. Screens share state through SharedContent.Instance (the current profile and
 * cached matchings), through PlayerPrefs keys that mark sign-up, skipped avatar and pending push
 * payloads, and through Navigator history. Paid actions go through CheckSubscription, which calls
 * exactly one of its two callbacks. Each frame, Update shows the offline popup, handles the Escape
 * key and lowers the frame rate after a period with no touch or mouse input.
 */
using UnityEngine;
using Assets.Scripts.UI;
using Assets.Scripts.Common.Services.API;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.Common.Services.Navigation;
using Assets.Scripts.Common.Services.Facebook;
using Assets.Scripts.UI.Chat;
using Assets.Scripts.Common.Messages;
using System;
using System.Collections.Generic;
using UniRx;
using System.Linq;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.ChatService;
using Assets.Scripts.UI.Base;
using SendBird;
using Newtonsoft.Json;
using Newtonsoft.Json.Utilities;
using Assets.Scripts.Common.Models;
using Assets.Scripts.Common.Services.API.Models.PushNotifications;
using Assets.Scripts.Common.Services.API.Models.Horoscope;
using Assets.Scripts.Common.Services.IAP;
using Assets.Scripts.Common.Services.API.Models.Responses;
using Assets.Scripts.UI.Utils.Extensions;
using Enums = Assets.Scripts.UI.Utils.Enums;

namespace Assets.Scripts.Common
{
    /// <summary>
    /// Every Setup method dereferences these inspector references during Start, so any unassigned
    /// field throws there and stops the rest of Start from running.
    /// </summary>
    public class ScreensManager : MonoBehaviour
    {
        #region variables

        [Header("Screens")]
        [SerializeField] private RegistrationV2MidScreen registrationV2MidScreen;
        [SerializeField] private SignInScreen signInScreen;
        [SerializeField] private LoginScreen logInScreen;
        [SerializeField] private ResetPasswordScreen resetPasswordScreen;
        [SerializeField] private UserNameScreen userNameScreen;
        [SerializeField] private UserGenderScreen userGenderScreen;
        [SerializeField] private UserBirtdateScreen userBirtdateScreen;
        [SerializeField] private UserSignScreen userSignScreen;
        [SerializeField] private UserBirthtimeScreen userBirthtimeScreen;
        [SerializeField] private UserBirthPlaceScreen userBirthPlaceScreen;
        [SerializeField] private UserPhotoScreen userPhotoScreen;
        [SerializeField] private WaitForNatalMapScreen waitForNatalMapScreen;
        [SerializeField] private NatalMapScreen natalMapScreen;
        [SerializeField] private UserProfileScreen userProfileScreen;
        [SerializeField] private EditUserProfileScreen editUserProfileScreen;
        [SerializeField] private MatchingScreen matchingScreen;
        [SerializeField] private SettingsScreen settingsScreen;
        [SerializeField] private HoroscopeDetailsScreen horoscopeDetailsScreen;
        [SerializeField] private CelebretiesScreen celebretiesScreen;
        [SerializeField] private MatchedEarlierCelebretiesScreen matchedCelebretiesScreen;
        [SerializeField] private AddPersonManuallyScreen addPersonManuallyScreen;
        [SerializeField] private MatchingWithPersonScreen matchingWithPersonScreen;
        [SerializeField] private CelebsMatchingCalculationScreen celebsMatchingCalculationScreen;
        [SerializeField] private MatchedCelebsListScreen matchedCelebsListScreen;
        [SerializeField] private MatchedCelebsDetailsScreen matchedCelebsDetailsScreen;
        [SerializeField] private BuildingSynastryDemoScreen buildingSynastryDemoScreen;
        [SerializeField] private BuySubscriptionScreen buySubscriptionScreen;
        [SerializeField] private PresentationScreen presentationScreen;
        [SerializeField] private ChatScreen chatScreen;
        [SerializeField] private ChannelScreen channelScreen;
        [SerializeField] private FindFriendsScreen findFriendsScreen;

        /// <summary>
        /// Kept inactive until one second after Start; activating it is the only thing the delayed
        /// timer in Start does besides assigning the Facebook login callback.
        /// </summary>
        [SerializeField] private GameObject services;
        /// <summary>
        /// Also serves as the anchor for finding the main Canvas that in-app notifications are
        /// instantiated under.
        /// </summary>
        [SerializeField] private CanvasGroup inputLocker;
        [SerializeField] private GameObject lostConnectionPopup;
        [SerializeField] private InAppNotification inAppNotificationPrefab;
        [SerializeField] private GameObject spinner;

        [Header("Popups")]
        [SerializeField] private BundleDetailsPopup bundleDetailsPopup;
        [SerializeField] private MatchingRequestsPopup matchingRequestsPopup;

        [Header("Bars")]
        [SerializeField] private Downbar downbar;

        /// <summary>
        /// PlayerPrefs key holding the latest push payload as JSON; it is written by the
        /// AstroPushPayload subscription and read and deleted once by
        /// CheckIfPushNotificationExists.
        /// </summary>
        private readonly string pushpayloadKey = "push_payload";
        /// <summary>
        /// Starts at construction time, so an Escape press within 300 ms of the component being
        /// created already counts as a double press and quits.
        /// </summary>
        private DateTime lastEscapeClickTime = DateTime.Now;
        /// <summary>
        /// Frame-rate tiers: 50 while the user interacts, 15 on animated screens once idle, 5 on
        /// all other screens once idle; the idle delay is 20 seconds.
        /// </summary>
        private int defaultFrameRate = 50;
        private int natalMapScreensFrameRate = 15;
        private int minFrameRate = 5;
        private float waitInSecBeforeDecreaseFrameRate = 20;
        private MatchingWithUserModel matchingWithUserDuringRegistration;
        /// <summary>
        /// Counts the name, gender, birth date and birth place confirmations in this session; birth
        /// time and photo do not increment it, and it is never reset or saved, so it starts at zero
        /// after each app restart.
        /// </summary>
        private int profileFillStepsPassed = 0;
        #endregion

        #region Properties
        /// <summary>
        /// Checks only that some network interface is reachable, not that the API server responds.
        /// </summary>
        public bool IsInternetAvailable { get { return Application.internetReachability != NetworkReachability.NotReachable; } }
        #endregion

        #region Unity lifecycle
        /// <summary>
        /// All screen callbacks are assigned before the first navigation or API call, so a screen
        /// never appears with its actions still unset.
        /// </summary>
        public void Start()
        {
            // Hides the native text field that mobile keyboards show above the on-screen keyboard.
            TouchScreenKeyboard.hideInput = true;
            Application.targetFrameRate = defaultFrameRate;
            Screen.fullScreen = false;
            // Keeps the device from dimming or locking while the app is in the foreground.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            LoginScreenSetup();
            SignInScreenSetup();
            ResetPasswordScreenSetup();
            UserNameScreenSetup();
            UserGenderScreenSetup();
            UserBirthDateScreenSetup();
            UserSignScreenSetup();
            UserBirthTimeScreenSetup();
            UserBirthPlaceScreenSetup();
            UserPhotoScreenSetup();
            UserProfileScreenSetup();
            EditUserProfileScreenSetup();
            SettingsScreenSetup();
            CelebretiesScreenSetup();
            MatchingScreenSetup();
            MatchingWithPersonScreenSetup();
            MatchingRequestsPopupSetup();
            BundleDetailsPopupSetup();
            MatchedCelebsListScreenSetup();
            CelebsMatchingCalculationScreenSetup();
            MatchedCelebsDetailsScreenSetup();
            MatchedCelebretiesScreenSetup();
            RegistrationV2MidScreenSetup();
            BuildingSynastryDemoScreenSetup();
            NatalMapScreenSetup();
            ChatScreenSetup();
            FindFriendsScreenSetup();
            // The Matching tab handler clears navigation history, so finishing the presentation
            // leaves Matching as the root screen.
            presentationScreen.NextAction = () => { OnDownbarTabClicked(Enums.DownbarTabs.Matching); };

            addPersonManuallyScreen.ShareLink = InviteFriends;
            // Every API failure reported through ErrorCatched goes to HandleError, in addition to
            // any Catch on individual promise chains.
            APIService.Instance.ErrorCatched += HandleError;

            // The presence of the auth key alone decides the route; its value is not checked here.
            // Without it the sign-in screen opens with the reverse-transition flag, and with it
            // the token is refreshed, the profile fetched and routed, and any failure goes to
            // HandleError.
            if (!PlayerPrefs.HasKey(AppStrings.AUTH_INFO_KEY))
            {
                ShowScreen<SignInScreen>(isRev: true);
            }
            else
            {
                APIService.Instance.RefreshToken()
                    .Then(() => APIService.Instance.GetUserProfile())
                    .Then(CheckUserProfileForCompleteness)
                    .Catch(HandleError);
            }

            // The Facebook completion callback is assigned only when this one-second timer fires,
            // at the same moment the services object is activated.
            Observable.Timer(TimeSpan.FromSeconds(1)).ObserveOnMainThread().Subscribe(_ =>
            {
                services.SetActive(true);
                FacebookService.Instance.OnLoginFnished = (res, isSuccess) =>
                {
                    APIService.Instance.AuthenticateWithFacebook(res, isSuccess)
                              .Then(() =>
                              {
                                  // Published after every successful Facebook authentication, for
                                  // returning users as well as new ones, before the profile is
                                  // fetched and routed.
                                  var log = new AnalyticLog() { Key = AppStrings.REGISTRATION_EVENT_KEY };
                                  log.Parameters.Add("provider", "facebook");
                                  MessageBroker.Default.Publish(new AnalyticLogMessage(log));

                                  return APIService.Instance.GetUserProfile();
                              })
                              .Then(CheckUserProfileForCompleteness);
                };

            });

            // Each received payload overwrites the stored one, so only the most recent push is
            // kept until the Matching tab consumes it.
            MessageBroker.Default.Receive<AstroPushPayload>().Subscribe(push => PlayerPrefs.SetString(pushpayloadKey, JsonConvert.SerializeObject(push)));

            // Every screen change sets the bar's state: only the six types listed here keep the
            // bar visible, and every other screen hides it.
            MessageBroker.Default.Receive<CurrentScreenMessage>().Subscribe(data =>
             {
                 Enums.ScreenStates state;
                 if (data.Payload == typeof(MatchingScreen) || data.Payload == typeof(NatalMapScreen) || data.Payload == typeof(ChatScreen) || data.Payload == typeof(UserProfileScreen) || data.Payload == typeof(BundleDetailsPopup) || data.Payload == typeof(CelebretiesScreen))
                 {
                     state = Enums.ScreenStates.Visible;
                 }
                 else { state = Enums.ScreenStates.VisibleWithoutBar; }

                 // ChangeState runs only when the state actually differs, so moving between two
                 // screens that both keep the bar does not trigger another transition.
                 if (downbar.CurrentState != state)
                 {
                     downbar.ChangeState(state);
                 }
             });

            MessageBroker.Default.Receive<DownbarTabClickedMessage>().Subscribe(data => OnDownbarTabClicked(data.Payload));
            // Each message creates a new notification instance under the Canvas that contains
            // inputLocker; nothing here destroys it, so its lifetime is left to InAppNotification.
            MessageBroker.Default.Receive<ShowAstroInAppNotificationMessage>().Subscribe(data =>
            {
                Canvas mainCanvas = inputLocker.GetComponentInParent<Canvas>();
                InAppNotification notification = Instantiate(inAppNotificationPrefab, mainCanvas.transform);
                notification.Init(data.Payload);
            });

            // Same handling as the previous subscription but for chat payloads; the two differ
            // only in the message type they receive.
            MessageBroker.Default.Receive<ShowSendbirdInAppNotificationMessage>().Subscribe(data =>
            {
                Canvas mainCanvas = inputLocker.GetComponentInParent<Canvas>();
                InAppNotification notification = Instantiate(inAppNotificationPrefab, mainCanvas.transform);
                notification.Init(data.Payload);
            });

            // First-open tracking is sent once per install: the key's presence is the marker and
            // the stored empty value is never read.
            if (!PlayerPrefs.HasKey(AppStrings.FIRST_OPEN_EVENT_KEY))
            {
                MessageBroker.Default.Publish(new TrackFirtsOpenMessage());
                PlayerPrefs.SetString(AppStrings.FIRST_OPEN_EVENT_KEY, string.Empty);
            }
        }
        #endregion

        #region Event handlers       
        /// <summary>
        /// Connects chat right away, then after a fixed two-second wait opens the first downbar tab
        /// and hides the spinner; the delay does not depend on whether the connection has finished.
        /// </summary>
        private void GoToDashboard()
        {
            ChatService.Instance.Connect();

            Observable.Timer(TimeSpan.FromSeconds(2)).Subscribe(_ =>
            {
                downbar.OnTab_Click(0);
                spinner.SetActive(false);
            });
        }

        /// <summary>
        /// Dispatches a push payload by type. Types other than the three handled here do nothing,
        /// and any exception, such as a non-numeric match id or malformed horoscope JSON, falls
        /// back to the Matching screen.
        /// </summary>
        private void OnInAppNotificationClicked(AstroPushPayload push)
        {
            try
            {
                switch (push.PayloadType)
                {
                    case PayloadType.Matching:
                        // An empty Data value means there is no specific match, so only the list
                        // is shown.
                        if (string.IsNullOrEmpty(push.Data))
                        {
                            ShowScreen<MatchingScreen>();
                        }
                        else
                        {
                            // History is reset to just MatchingScreen so that going back from the
                            // match details lands on the list; for example, Data "42" opens match
                            // 42 with place 0.
                            Navigator.Instance.ClearHistory().AddToHistory(typeof(MatchingScreen));
                            ShowMatchingDetails(long.Parse(push.Data), 0);
                        }

                        break;
                    case PayloadType.Horoscope:
                        // Seeds history only when it is empty, so Back from the horoscope still
                        // has somewhere to go when the push is the first navigation.
                        if (Navigator.Instance.IsHistoryEmpty) { Navigator.Instance.AddToHistory(typeof(MatchingScreen)); }
                        // For horoscope pushes, Data must be HoroscopeModel JSON; its SubjectKey
                        // and Type select what the details screen loads.
                        var model = JsonConvert.DeserializeObject<HoroscopeModel>(push.Data);
                        ShowScreen<HoroscopeDetailsScreen>();
                        horoscopeDetailsScreen.Init(model.SubjectKey, model.Type);
                        break;
                    case PayloadType.HoroscopeSubjects:
                        // Tab index 4 is passed straight to the downbar; which tab that is depends
                        // on the downbar's own ordering.
                        downbar.OnTab_Click(4);
                        break;
                }
            }
            catch (Exception ex)
            {
                print("EXCEPTIO WHILE PUSH HANDLE: " + ex.Message + " \n " + ex.StackTrace);
                ShowScreen<MatchingScreen>();
            }
        }

        /// <summary>
        /// Every navigation in this class goes through here; addToHistory defaults to true, so
        /// screens that should not be reachable with Back pass false explicitly.
        /// </summary>
        private void ShowScreen<T>(bool addToHistory = true, bool isRev = false) where T : BaseScreen => Navigator.Instance.GoTo(new NavigationArgs(typeof(T), addToHistory, isRev));

        private void FindFriendsScreenSetup()
        {
            // The invite link and match details use the same handlers as the add-person screen and
            // the matching screen.
            findFriendsScreen.ShareInviteLink = InviteFriends;
            findFriendsScreen.ShowMatchingWithPersonScreen = ShowMatchingDetails;
        }

        private void BuildingSynastryDemoScreenSetup()
        {
            // Runs when the synastry demo finishes: the match opens with place 0 and is not added
            // to history, and history is then reset to only MatchingScreen, so Back goes to the
            // matching list and not into registration.
            buildingSynastryDemoScreen.ShowNextScreen = match =>
            {
                matchingWithPersonScreen.Activate();
                matchingWithPersonScreen.Init(match, 0);
                ShowScreen<MatchingWithPersonScreen>(false);
                Navigator.Instance.ClearHistory().AddToHistory(typeof(MatchingScreen));
            };
        }

        /// <summary>
        /// Second half of the registration-V2 flow: the user enters a second person's data, which
        /// is gated by subscription, and a successful match leads to the synastry demo screen.
        /// </summary>
        private void RegistrationV2MidScreenSetup()
        {
            registrationV2MidScreen.NextAction = () =>
            {
                ShowScreen<AddPersonManuallyScreen>(false);
                addPersonManuallyScreen.Init(LocalizationService.Instance.GetTextByKey("AddSecondPersonData_Title"), userData =>
                {
                    void onSuccess()
                    {
                        // Runs either immediately when the user already has a subscription, or
                        // later when the subscription screen reports success.
                        APIService.Instance.MakeMatchingWithUserByData(userData)
                                  .Then(match =>
                                  {
                                      ShowScreen<BuildingSynastryDemoScreen>(false);
                                      buildingSynastryDemoScreen.Init(match);
                                  });
                    }

                    // Re-enables the form's Next button so the user can try again after declining
                    // the purchase.
                    void onFail()
                    {
                        addPersonManuallyScreen.ActivateNextButton();
                        buySubscriptionScreen.Hide();
                    }

                    CheckSubscription(onSuccess, () =>
                    {
                        // The analytics event fires each time the gate fails, before the
                        // subscription screen is shown.
                        MessageBroker.Default.Publish(new AnalyticLogMessage(new AnalyticLog() { Key = AppStrings.SUBSCRIBE_ADDED_SECOND_PERSON_DATA_DURING_REGISTRATION_EVENT_KEY }));
                        buySubscriptionScreen.Init(LocalizationService.Instance.GetTextByKey("BuySubscription_CancelationMessage"), onSuccess, onFail);
                    });
                });
            };
        }
        #endregion

        #region Input
        /// <summary>
        /// Central error sink for promise chains and APIService.ErrorCatched.
        /// </summary>
        private void HandleError(Exception ex)
        {
            // Runs for every error, whichever screen caused it, so the add-person form's Next
            // button is always usable again.
            addPersonManuallyScreen.ActivateNextButton();

            // Bad requests show the server's own message; token errors log the user out; every
            // other error shows a generic localized text followed by the exception message.
            if (ex is BadRequestException)
            {
                ToastManager.Instance.ShowToast(ex.Message);
            }
            else if (ex is TokenException)
            {
                // No logout happens when no last screen is stored or when the stored value equals
                // the login screen's GameObject name, so token failures during login do not bounce
                // the user back to sign-in.
                if (string.IsNullOrEmpty(PlayerPrefs.GetString(AppStrings.LAST_SCREEN_KEY)) || PlayerPrefs.GetString(AppStrings.LAST_SCREEN_KEY).Equals(logInScreen.name)) { return; }
                Logout();
                ToastManager.Instance.ShowToast(LocalizationService.Instance.GetTextByKey("Api_AuthFailedMessage"));
            }
            else
            {
                ToastManager.Instance.ShowToast(LocalizationService.Instance.GetTextByKey("UnexpectedError") + "\n" + ex.Message);
                print(ex.Message + "\n" + ex.StackTrace);
            }
        }

        private void Update()
        {
            // Evaluated every frame, so the popup follows reachability changes without any event.
            lostConnectionPopup.SetActive(!IsInternetAvailable);

            // Escape is ignored while the subscription screen is active or while offline, so Back
            // cannot close the purchase flow or navigate without a connection.
            if (Input.GetKeyUp(KeyCode.Escape) && !buySubscriptionScreen.gameObject.activeInHierarchy && IsInternetAvailable)
            {
                Application.targetFrameRate = defaultFrameRate;
                // Two releases within 300 ms quit the app; for example, a release at t=0 goes back
                // one screen and a second at t=0.2 s quits. The first press has always already
                // navigated back.
                if ((DateTime.Now - lastEscapeClickTime).TotalMilliseconds < 300) { Application.Quit(); }
                else { Navigator.Instance.GoBack(); }

                // Updated on every handled release, so three quick presses quit on the second one.
                lastEscapeClickTime = DateTime.Now;
            }

            // Input is polled after the Escape handling each frame; both polls only drive the idle
            // frame-rate logic.
            GetMouseInput();
            GetTouchInput();
        }

        /// <summary>
        /// Stores the profile as the shared current profile and routes by RegistrationFlow. Values
        /// other than 1 to 4 match no case and nothing is shown.
        /// </summary>
        private void CheckUserProfileForCompleteness(UserProfileModel profile)
        {
            SharedContent.Instance.UserProfile = profile;

            // The sign-up marker is set during sign-up and nothing in this class deletes it, so
            // once set every later call clears history.
            if (PlayerPrefs.HasKey(AppStrings.FROM_SIGN_UP_KEY))
            {
                Navigator.Instance.ClearHistory();
            }

            switch (SharedContent.Instance.UserProfile.RegistrationFlow)
            {
                case 1:
                case 3:
                    {
                        // Fields are checked in a fixed order (name, gender, birth date, place,
                        // photo) and only the first missing one gets a screen; each confirmation
                        // calls back here, which moves the user forward one step at a time. A
                        // longitude or latitude of exactly 0 counts as unset.
                        if (string.IsNullOrEmpty(profile.FirstName))
                        {
                            // The name step is not added to history, so Back cannot leave
                            // onboarding from its first screen.
                            ShowScreen<UserNameScreen>(false);
                            userNameScreen.Init(profile);
                        }
                        else if (profile.Gender == UserGender.NotSpecified)
                        {
                            ShowScreen<UserGenderScreen>();
                            userGenderScreen.Init(profile);
                        }
                        else if (profile.DateOfBirth == null)
                        {
                            // Confirming this screen continues to the sign and birth-time screens
                            // before coming back here, because its callback does not call this
                            // method directly.
                            ShowScreen<UserBirtdateScreen>();
                            userBirtdateScreen.Init(profile);
                        }
                        else if (string.IsNullOrEmpty(profile.PlaceId) || profile.Longitude == 0 || profile.Latitude == 0)
                        {
                            ShowScreen<UserBirthPlaceScreen>();
                            userBirthPlaceScreen.Init(profile);
                        }
                        else if (string.IsNullOrEmpty(profile.AvatarUrl) && !PlayerPrefs.HasKey(AppStrings.AVATAR_SKIPED_KEY))
                        {
                            // A stored skip marker lets a user without an avatar pass this step;
                            // the marker is cleared again whenever an avatar upload succeeds.
                            ShowScreen<UserPhotoScreen>();
                            userPhotoScreen.Init(profile);
                        }
                        else
                        {
                            // The event is sent only after three or more fill steps in this
                            // session; for example, a new user who entered name, gender and birth
                            // date has a count of 3 and is logged, while a returning user with a
                            // complete profile has 0 and is not.
                            if (profileFillStepsPassed >= 3)
                            {
                                var log = new AnalyticLog() { Key = AppStrings.PROFILE_FILLED_EVENT_KEY };
                                log.Parameters.Add("reg_flow", $"{SharedContent.Instance.UserProfile.RegistrationFlow}");
                                MessageBroker.Default.Publish(new AnalyticLogMessage(log));
                            }

                            GoToDashboard();
                        }

                        break;
                    }
                case 2:
                case 4:

                    {
                        // Flows 2 and 4 check the same fields as flows 1 and 3, except the photo,
                        // but collect them all on one combined form and not screen by screen.
                        if (string.IsNullOrEmpty(profile.FirstName) || profile.Gender == UserGender.NotSpecified || profile.DateOfBirth == null || string.IsNullOrEmpty(profile.PlaceId) || profile.Longitude == 0 || profile.Latitude == 0)
                        {
                            // Activated before navigation so the form exists when Init runs right
                            // after ShowScreen.
                            addPersonManuallyScreen.Activate();
                            ShowScreen<AddPersonManuallyScreen>();
                            addPersonManuallyScreen.Init(LocalizationService.Instance.GetTextByKey("AddYourData_Title"), prof =>
                            {
                                // The email is copied from the stored profile onto the form's
                                // result before the update is sent.
                                prof.Email = SharedContent.Instance.UserProfile.Email;
                                APIService.Instance.UpdateUserProfile(prof).Then(prf =>
                               {
                                   ChatService.Instance.UpdateUserInfo();
                                   // With a changed avatar, the registration-V2 screen opens only
                                   // after the upload succeeds, and the shared profile becomes the
                                   // upload's result, not the update's.
                                   if (addPersonManuallyScreen.IsAvatarChanged)
                                   {
                                       APIService.Instance.UploadUserAvatar(SharedContent.Instance.UserProfile).Then(pr =>
                                       {
                                           PlayerPrefs.DeleteKey(AppStrings.AVATAR_SKIPED_KEY);
                                           SharedContent.Instance.UserProfile = pr;
                                           ShowScreen<RegistrationV2MidScreen>(false);
                                           ChatService.Instance.UpdateUserInfo();
                                       });
                                   }
                                   else
                                   {
                                       SharedContent.Instance.UserProfile = prf;
                                       ShowScreen<RegistrationV2MidScreen>(false);
                                   }
                               });
                            }, SharedContent.Instance.UserProfile, true);
                            // Clearing history after showing the form leaves the form with no Back
                            // target.
                            Navigator.Instance.ClearHistory();
                        }
                        else
                        {
                            GoToDashboard();
                        }

                        break;
                    }
            }
        }

        private void ShowPresentationScreen()
        {
            // The waiting screen stays visible until the timer below fires; if the horoscope
            // request fails, HandleError shows a toast and the waiting screen remains current.
            ShowScreen<WaitForNatalMapScreen>();
            waitForNatalMapScreen.Init(SharedContent.Instance.UserProfile);

            APIService.Instance.GetNatalHoroscope()
                               .Then(horoscope =>
                               {
                                   // Caches the chart on the shared profile, so the Me tab later
                                   // skips its own request.
                                   SharedContent.Instance.UserProfile.NatalChart = horoscope;
                                   presentationScreen.Activate();
                                   presentationScreen.Init(horoscope.Texts.House.Texts, SharedContent.Instance.UserProfile.Gender, horoscope.ShareStoryUrl);

                                   // The presentation always appears a fixed ten seconds after the
                                   // horoscope arrives, however long the request took.
                                   Observable.Timer(TimeSpan.FromSeconds(10))
                                              .ObserveOnMainThread()
                                              .Subscribe(_ =>
                                              {
                                                  presentationScreen.Play();
                                                  ShowScreen<PresentationScreen>(false);
                                                  // Cleared after showing so the presentation becomes
                                                  // the only screen and Back has no earlier target.
                                                  Navigator.Instance.ClearHistory();
                                              });
                               })
                               .Catch(HandleError);
        }

        private void LoginScreenSetup()
        {
            // Login reuses the same routing as startup: authenticate, fetch the profile, then pick
            // the onboarding step or the dashboard.
            logInScreen.ConfirmAction = (email, pass) =>
            {
                APIService.Instance.AuthenticateWithEmail(email, pass)
                                   .Then(() => APIService.Instance.GetUserProfile())
                                   .Then(CheckUserProfileForCompleteness);
            };

            logInScreen.GoToResetPasswordAction = () => ShowScreen<ResetPasswordScreen>();

            logInScreen.FacebookLoginAction = () => FacebookService.Instance.LogIn();
        }

        private void SignInScreenSetup()
        {
            signInScreen.ConfirmAction = (email, pass) =>
            {
                // Sign-up creates the account, logs the registration event, then authenticates
                // with the same credentials, because the profile request that follows needs an
                // authenticated session.
                APIService.Instance.SignInWithEmail(email, pass)
                                   .Then(() =>
                                    {
                                        var log = new AnalyticLog() { Key = AppStrings.REGISTRATION_EVENT_KEY };
                                        log.Parameters.Add("provider", "email_password");
                                        MessageBroker.Default.Publish(new AnalyticLogMessage(log));
                                    })
                                   .Then(() => APIService.Instance.AuthenticateWithEmail(email, pass))
                                   .Then(() => APIService.Instance.GetUserProfile())
                                   .Then(p =>
                                   {
                                       // Marks that this session came from sign-up;
                                       // CheckUserProfileForCompleteness then clears history
                                       // whenever it runs.
                                       PlayerPrefs.SetString(AppStrings.FROM_SIGN_UP_KEY, "");
                                       SharedContent.Instance.UserProfile = p;

                                       // Flows 1 and 3 use the step-by-step routing, while every
                                       // other flow value goes straight to the combined form
                                       // without checking which fields are already filled.
                                       switch (SharedContent.Instance.UserProfile.RegistrationFlow)
                                       {
                                           case 1:
                                           case 3:
                                               {
                                                   CheckUserProfileForCompleteness(SharedContent.Instance.UserProfile);
                                                   break;
                                               }
                                           default:
                                               {
                                                   ShowScreen<AddPersonManuallyScreen>(false);
                                                   addPersonManuallyScreen.Init(LocalizationService.Instance.GetTextByKey("AddYourData_Title"), prof =>
                                                   {
                                                       prof.Email = SharedContent.Instance.UserProfile.Email;
                                                       APIService.Instance.UpdateUserProfile(prof).Then(prf =>
                                                       {
                                                           ChatService.Instance.UpdateUserInfo();
                                                           if (addPersonManuallyScreen.IsAvatarChanged)
                                                           {
                                                               // The local avatar image is captured before the
                                                               // upload and put back onto the returned profile,
                                                               // because the upload result replaces the shared
                                                               // profile object.
                                                               var avatarImage = SharedContent.Instance.UserProfile.AvatarImage;
                                                               APIService.Instance.UploadUserAvatar(SharedContent.Instance.UserProfile).Then(pr =>
                                                               {
                                                                   PlayerPrefs.DeleteKey(AppStrings.AVATAR_SKIPED_KEY);
                                                                   SharedContent.Instance.UserProfile = pr;
                                                                   SharedContent.Instance.UserProfile.AvatarImage = avatarImage;
                                                                   ShowScreen<RegistrationV2MidScreen>(false);
                                                                   ChatService.Instance.UpdateUserInfo();
                                                               });
                                                           }
                                                           else
                                                           {
                                                               SharedContent.Instance.UserProfile = prf;
                                                               ShowScreen<RegistrationV2MidScreen>(false);
                                                           }
                                                       });
                                                   }, SharedContent.Instance.UserProfile, true);
                                                   // As in the flow 2/4 branch of the completeness
                                                   // check, the form becomes the root with no Back
                                                   // target.
                                                   Navigator.Instance.ClearHistory();
                                                   break;
                                               }
                                       }

                                      
                                   });
            };

            signInScreen.GoToLogInAction = () => ShowScreen<LoginScreen>();

            signInScreen.FacebookLoginAction = () => FacebookService.Instance.LogIn();
        }

        private void UserNameScreenSetup()
        {
            // The counter is incremented before the request, so a confirmation whose update fails
            // still counts toward the profile-filled threshold.
            userNameScreen.ConfirmAction = profile =>
            {
                profileFillStepsPassed++;
                // The updated profile is routed first, and chat user info is refreshed afterwards
                // with the new name.
                APIService.Instance.UpdateUserProfile(profile)
                                   .Then(p =>
                                   {
                                       CheckUserProfileForCompleteness(p);
                                       ChatService.Instance.UpdateUserInfo();
                                   });
            };
        }

        private void UserGenderScreenSetup() => userGenderScreen.ConfirmAction = profile =>
                                                                                {
                                                                                    profileFillStepsPassed++;
                                                                                    APIService.Instance.UpdateUserProfile(profile)
                                                                                    .Then(CheckUserProfileForCompleteness);
                                                                                };

        /// <summary>
        /// Does not go through the completeness routing: after the update the sign screen opens,
        /// and it hands the profile on to the birth-time screen.
        /// </summary>
        private void UserBirthDateScreenSetup() => userBirtdateScreen.ConfirmAction = model =>
                                                                                      {
                                                                                          profileFillStepsPassed++;
                                                                                          APIService.Instance.UpdateUserProfile(model)
                                                                                                    .Then(p =>
                                                                                                     {
                                                                                                         // Activated before navigation so the screen exists
                                                                                                         // when Init is called with the server's profile.
                                                                                                         userSignScreen.Activate();
                                                                                                         ShowScreen<UserSignScreen>();
                                                                                                         userSignScreen.Init(p);
                                                                                                     });
                                                                                      };

        /// <summary>
        /// Makes no API call; the profile is passed on unchanged, and the birth-time screen is not
        /// added to history.
        /// </summary>
        private void UserSignScreenSetup() => userSignScreen.ConfirmAction = profile =>
                                                                             {
                                                                                 ShowScreen<UserBirthtimeScreen>(false);
                                                                                 userBirthtimeScreen.Init(profile);
                                                                             };

        /// <summary>
        /// Birth time is saved only on this path, because the completeness routing never shows the
        /// birth-time screen itself; this step does not increment the fill counter.
        /// </summary>
        private void UserBirthTimeScreenSetup() => userBirthtimeScreen.ConfirmAction = profile => APIService.Instance.UpdateUserProfile(profile).Then(CheckUserProfileForCompleteness);

        private void UserBirthPlaceScreenSetup() => userBirthPlaceScreen.ConfirmAction = profile =>
                                                                                        {
                                                                                            profileFillStepsPassed++;
                                                                                            APIService.Instance.UpdateUserProfile(profile)
                                                                                             .Then(CheckUserProfileForCompleteness);
                                                                                        };
        private void UserPhotoScreenSetup()
        {
            // Skipping stores the marker and re-runs routing with the current profile, which then
            // passes the photo step and reaches the dashboard, or the earlier step still missing.
            userPhotoScreen.SkipAction = () =>
            {
                PlayerPrefs.SetString(AppStrings.AVATAR_SKIPED_KEY, "");
                CheckUserProfileForCompleteness(SharedContent.Instance.UserProfile);
            };
            userPhotoScreen.ConfirmAction = profile =>
            {
                // Calls BlockInput with ten seconds before starting the upload; see BlockInput for
                // what happens to the locker.
                BlockInput(10f);
                APIService.Instance.UploadUserAvatar(profile).Then(p =>
                                                                    {
                                                                        CheckUserProfileForCompleteness(p);
                                                                        ChatService.Instance.UpdateUserInfo();
                                                                    });
            };
        }

        /// <summary>
        /// The result's Value is passed to the reset screen to show success or failure, and
        /// transport errors go to HandleError.
        /// </summary>
        private void ResetPasswordScreenSetup() => resetPasswordScreen.ResetPasswordAction = email => APIService.Instance.ResetPassword(email)
                                                                                                     .Then(res => resetPasswordScreen.OnSendingResult(res.Value))
                                                                                                     .Catch(HandleError);

        /// <summary>
        /// Every tab starts a fresh history and its screen is shown without being added to history,
        /// so each tab is a root screen; tab values not listed do nothing beyond clearing history.
        /// </summary>
        private void OnDownbarTabClicked(Enums.DownbarTabs tab)
        {
            Navigator.Instance.ClearHistory();

            switch (tab)
            {
                case Enums.DownbarTabs.Matching:
                    // A stored push payload takes priority over the matching list: it is
                    // dispatched and consumed, and the list is not shown.
                    if (CheckIfPushNotificationExists())
                    {

                        break;
                    }

                    ShowScreen<MatchingScreen>(false);
                    break;

                case Enums.DownbarTabs.Me:
                    // The screen opens immediately and is initialized later if the chart still has
                    // to be fetched.
                    ShowScreen<NatalMapScreen>(false);
                    if (SharedContent.Instance.UserProfile.NatalChart == null)
                    {
                        APIService.Instance.GetNatalHoroscope()
                                           .Then(horoscope =>
                                           {
                                               SharedContent.Instance.UserProfile.NatalChart = horoscope;
                                               natalMapScreen.Init(SharedContent.Instance.UserProfile);
                                           })
                                           .Catch(er =>
                                           {
                                               // On failure the app navigates back and reports the
                                               // error; history was just cleared above, so what
                                               // GoBack does next is left to Navigator.
                                               Navigator.Instance.GoBack();
                                               HandleError(er);
                                           });
                    }
                    else
                    {
                        natalMapScreen.Init(SharedContent.Instance.UserProfile);
                    }

                    break;
                case Enums.DownbarTabs.Chat:
                    ShowScreen<ChatScreen>(false);
                    break;
                case Enums.DownbarTabs.Profile:
                    ShowScreen<UserProfileScreen>(false);
                    break;
                case Enums.DownbarTabs.Celebs:
                    ShowScreen<CelebretiesScreen>(false);
                    break;
            }
        }

        /// <summary>
        /// Returns false when no push is stored; otherwise dispatches it and removes it, so each
        /// stored push is handled at most once.
        /// </summary>
        private bool CheckIfPushNotificationExists()
        {
            if (!PlayerPrefs.HasKey(pushpayloadKey)) { return false; }
            OnInAppNotificationClicked(JsonConvert.DeserializeObject<AstroPushPayload>(PlayerPrefs.GetString(pushpayloadKey)));
            // Deleted after dispatch; OnInAppNotificationClicked catches its own exceptions, so
            // reaching this line does not depend on the dispatch succeeding.
            PlayerPrefs.DeleteKey(pushpayloadKey);
            return true;
        }

        private void UserProfileScreenSetup()
        {
            userProfileScreen.ShowEditProfileAction = () =>
                {
                    ShowScreen<EditUserProfileScreen>();
                    editUserProfileScreen.Init(SharedContent.Instance.UserProfile);
                };

            userProfileScreen.ShowSettingsAction = () => ShowScreen<SettingsScreen>();

            // The horoscope screen here is initialized with only the subject key, unlike the push
            // path, which also passes a type.
            userProfileScreen.ShowHoroscopeAction = subjKey => { ShowScreen<HoroscopeDetailsScreen>(); horoscopeDetailsScreen.Init(subjKey); };

            // Opening the story reuses the natal-chart flow: a waiting screen, the horoscope
            // request, then the presentation after ten seconds.
            userProfileScreen.ShowStoryAction = ShowPresentationScreen;
        }

        /// <summary>
        /// The shared profile becomes the submitted profile object, not the server's response, and
        /// avatar changes are uploaded after the profile update succeeds.
        /// </summary>
        private void EditUserProfileScreenSetup() => editUserProfileScreen.SaveAction = profile =>
                                                                                        {
                                                                                            // Kept so that a failed avatar upload can put the
                                                                                            // previous image back on the shared profile.
                                                                                            var oldAvatarImage = SharedContent.Instance.UserProfile.AvatarImage;
                                                                                            APIService.Instance.UpdateUserProfile(profile)
                                                                                                        .Then(p =>
                                                                                                        {
                                                                                                            // RefreshData runs before the shared profile is
                                                                                                            // replaced with the edited one.
                                                                                                            SharedContent.Instance.RefreshData();
                                                                                                            SharedContent.Instance.UserProfile = profile;
                                                                                                            ChatService.Instance.UpdateUserInfo();
                                                                                                            if (editUserProfileScreen.IsAvatarChanged)
                                                                                                            {
                                                                                                                APIService.Instance.UploadUserAvatar(profile).Then(pr =>
                                                                                                                    {
                                                                                                                        PlayerPrefs.DeleteKey(AppStrings.AVATAR_SKIPED_KEY);
                                                                                                                        // Only the avatar URL is taken from the upload
                                                                                                                        // result, so the edited fields already on the shared
                                                                                                                        // profile are kept.
                                                                                                                        SharedContent.Instance.UserProfile.AvatarUrl = pr.AvatarUrl;
                                                                                                                        // The editor closes only after every request in the
                                                                                                                        // chain has succeeded; on any failure it stays open
                                                                                                                        // and the error is shown.
                                                                                                                        Navigator.Instance.GoBack();
                                                                                                                        ChatService.Instance.UpdateUserInfo();
                                                                                                                    })
                                                                                                                    .Catch(ex =>
                                                                                                                    {
                                                                                                                        SharedContent.Instance.UserProfile.AvatarImage = oldAvatarImage;
                                                                                                                        HandleError(ex);
                                                                                                                    });
                                                                                                            }
                                                                                                            else { Navigator.Instance.GoBack(); }
                                                                                                        })
                                                                                                         .Catch(HandleError);
                                                                                        };

        private void SettingsScreenSetup()
        {
            settingsScreen.Logout = () =>
            {
                Logout();
            };

            // The subscription screen opens whether or not the user is subscribed; the check only
            // decides the flag it receives, and both of its callbacks just hide it.
            settingsScreen.ShowSubscriptions = () =>
            {
                void showScreen(bool hasSubscription)
                {
                    buySubscriptionScreen.Init(LocalizationService.Instance.GetTextByKey("BuySubscription_CancelationMessage4"), buySubscriptionScreen.Hide, buySubscriptionScreen.Hide, hasSubscription);

                    //log AnalyticsManager shows subscriptions dialog
                    MessageBroker.Default.Publish(new AnalyticLogMessage(new AnalyticLog() { Key = AppStrings.SUBSCRIBE_IN_SETTINGS_EVENT_KEY }));
                }

                CheckSubscription(() => showScreen(true), () => showScreen(false));
            };

            settingsScreen.ShowChat = () => ShowScreen<ChatScreen>();

        }

        /// <summary>
        /// Removes the auth, attribution, avatar-skip and last-screen keys; the sign-up marker and
        /// any stored push payload are kept. Coroutines are stopped on this component only, then
        /// the API queue and history are cleared before sign-in opens as a root screen.
        /// </summary>
        private void Logout()
        {
            PlayerPrefs.DeleteKey(AppStrings.AUTH_INFO_KEY);
            PlayerPrefs.DeleteKey(AppStrings.AF_OPEN_ATTRIBUTION_DATA_KEY);
            PlayerPrefs.DeleteKey(AppStrings.AVATAR_SKIPED_KEY);
            PlayerPrefs.DeleteKey(AppStrings.LAST_SCREEN_KEY);
            StopAllCoroutines();
            APIService.Instance.ClearQueue();
            Navigator.Instance.ClearHistory();

            ShowScreen<SignInScreen>(false);
        }

        private void CelebretiesScreenSetup()
        {
            // The bundle popup is shown by changing its own state, not through Navigator, so it
            // never enters navigation history.
            celebretiesScreen.ShowBundleAction = bundleModel =>
                                                {
                                                    bundleDetailsPopup.Init(bundleModel);
                                                    bundleDetailsPopup.ChangeState(Enums.ScreenStates.Visible);
                                                };

            // Initialized before navigation, so the screen already has its bundles when it
            // appears.
            celebretiesScreen.ShowMatchedEarlierBundlesAction = bundles =>
                                                                {
                                                                    matchedCelebretiesScreen.Init(bundles);
                                                                    ShowScreen<MatchedEarlierCelebretiesScreen>();
                                                                };
        }

        /// <summary>
        /// Here the screen is shown first and initialized after, the reverse of the previous
        /// handler.
        /// </summary>
        private void MatchedCelebretiesScreenSetup() => matchedCelebretiesScreen.ShowBundleAction = bundle =>
                                                                                         {
                                                                                             ShowScreen<MatchedCelebsListScreen>();
                                                                                             matchedCelebsListScreen.Init(bundle);
                                                                                         };

        private void MatchingScreenSetup()
        {
            // Adding a person manually requires a subscription; the form is shown with a back
            // button and is added to history.
            matchingScreen.ShowAddPersonManuallyScreen = () =>
            {
                ShowScreen<AddPersonManuallyScreen>();
                addPersonManuallyScreen.Init(LocalizationService.Instance.GetTextByKey("AddPersonManually_Title"), prof =>
                {
                    void onSuccess()
                    {
                        APIService.Instance.MakeMatchingWithUserByData(prof)
                                            .Then(match =>
                                            {
                                                // Hides the subscription screen even when it was
                                                // never shown, because this same callback is also
                                                // the direct path for subscribed users.
                                                buySubscriptionScreen.Hide();
                                                matchingWithPersonScreen.Init(match, 0);
                                                // A manually added match opens with place 0 and is
                                                // not added to history.
                                                ShowScreen<MatchingWithPersonScreen>(false);
                                            })
                                            .Catch(HandleError);
                    }

                    void onFail()
                    {
                        buySubscriptionScreen.Hide();
                        addPersonManuallyScreen.ActivateNextButton();
                    }

                    CheckSubscription(onSuccess, () =>
                    {
                        // The analytics event is sent each time a user without a subscription
                        // tries to add a person.
                        MessageBroker.Default.Publish(new AnalyticLogMessage(new AnalyticLog() { Key = AppStrings.ADDED_PERSON_MANUALLY_EVENT_KEY }));
                        buySubscriptionScreen.Init(LocalizationService.Instance.GetTextByKey("BuySubscription_CancelationMessage3"), onSuccess, onFail);
                    });
                }, withBackButton: true);

            };

            matchingScreen.ShowFindFriendsScreen = () => ShowScreen<FindFriendsScreen>();

            // Matching list entries open through the shared match-detail loader, which uses the
            // cache first and the API otherwise.
            matchingScreen.ShowMatchingWithPersonScreen = ShowMatchingDetails;

            matchingScreen.RemoveMatching = matchId => APIService.Instance.RemoveMatching(matchId);

        }

        private void MatchingWithPersonScreenSetup()
        {
            // The screen supplies its own success action; cancelling just hides the subscription
            // screen.
            matchingWithPersonScreen.Subscribe = onSubscribe => buySubscriptionScreen.Init(LocalizationService.Instance.GetTextByKey("BuySubscription_CancelationMessage2"), onSubscribe, buySubscriptionScreen.Hide);

            // Starting a chat requires a subscription. The channel is looked up by both user ids,
            // an existing channel is reused and a new one is created only when none is found.
            matchingWithPersonScreen.StartChat = (personId, matchId) =>
            {
                void onHaveSubscription()
                {
                    ChatService.Instance.GetChannelsList(new List<string>() { personId.ToString(), SharedContent.Instance.UserProfile.Id.ToString() })
                    .Then(channels =>
                    {
                        void showChannel(GroupChannel ch)
                        {
                            channelScreen.Init(ch);
                            ShowScreen<ChannelScreen>(false);
                        }

                        // Marked for the dashboard whether the channel is reused or newly created.
                        APIService.Instance.MarkMatchingForDashboard(matchId);
                        // A null or empty list leads to creating the chat; otherwise the first
                        // channel returned is opened.
                        if (channels == null || !channels.Any()) { ChatService.Instance.CreateChat(personId).Then(showChannel); }
                        else { showChannel(channels.First()); }
                    });
                }

                // After a successful purchase the same chat-opening path runs as for an already
                // subscribed user.
                void onHaveNoSubscription() => buySubscriptionScreen.Init(LocalizationService.Instance.GetTextByKey("BuySubscription_CancelationMessage4"), onHaveSubscription, buySubscriptionScreen.Hide);

                CheckSubscription(onHaveSubscription, onHaveNoSubscription);
            };
        }

        private void InviteFriends()
        {
            // The invite URL from the shared profile is appended on a new line after the localized
            // message; the analytics event is published right after ShareText is called.
            NativeShare.Instance.ShareText(LocalizationService.Instance.GetTextByKey("InviteFriends_Subject"), LocalizationService.Instance.GetTextByKey("InviteFriends_Message") + "\n" + SharedContent.Instance.UserProfile.InviteUrl);
            // log AnalyticsManager share a link
            MessageBroker.Default.Publish(new AnalyticLogMessage(new AnalyticLog() { Key = AppStrings.INVITE_FRIEND_EVENT_KEY }));
        }

        private void MatchingRequestsPopupSetup()
        {
            matchingRequestsPopup.ShowInviteFriends = InviteFriends;

            // Accepting a request needs a subscription, and the popup reports the outcome for the
            // request id in every path: success, request failure or a declined purchase.
            matchingRequestsPopup.AcceptMatchRequest =
            requestId =>
            {
                void hasSubscriptionAction()
                {
                    buySubscriptionScreen.Hide();
                    // Hides the subscription screen first, because this action also runs directly
                    // for already subscribed users.
                    APIService.Instance.ProcessMatchingRequest(requestId, true).Then(res =>
                    {
                        matchingRequestsPopup.OnRequestProceed(true, requestId);
                        matchingRequestsPopup.Close();
                        // The accepted matching is added to the shared list before its rank is
                        // computed, so it is included in the ranking.
                        SharedContent.Instance.UsersMatchings.Add(res);
                        // Rank is the one-based position when sorted by score, highest first; for
                        // example, existing scores 95 and 60 plus a new 80 sort as 95, 80, 60,
                        // giving place 2.
                        int place = SharedContent.Instance.UsersMatchings.OrderByDescending(x => x.Score).IndexOf(x => x.Id == res.Id) + 1;
                        matchingWithPersonScreen.Init(res, place);
                        ShowScreen<MatchingWithPersonScreen>();
                    })
                    .Catch(_ => matchingRequestsPopup.OnRequestProceed(false, requestId));
                }

                void cancelAction()
                {
                    buySubscriptionScreen.Hide();
                    matchingRequestsPopup.OnRequestProceed(false, requestId);
                }

                void hasNoSubscriptionAction() => buySubscriptionScreen.Init(LocalizationService.Instance.GetTextByKey("BuySubscription_CancelationMessage3"), hasSubscriptionAction, cancelAction);

                CheckSubscription(hasSubscriptionAction, hasNoSubscriptionAction);
            };

            // Rejecting needs no subscription and reports success or failure back to the popup.
            matchingRequestsPopup.RejectMatchRequest =
            requestId =>
            {
                APIService.Instance.ProcessMatchingRequest(requestId, false).Then(_ => matchingRequestsPopup.OnRequestProceed(true, requestId))
                                                                            .Catch(_ => matchingRequestsPopup.OnRequestProceed(false, requestId));
            };

            // Closing the popup returns to the Matching tab, which consumes a pending push if one
            // is stored.
            matchingRequestsPopup.OnClose += () => OnDownbarTabClicked(Enums.DownbarTabs.Matching);
        }

        private void BundleDetailsPopupSetup()
        {
            // Closes the popup, activates the calculation and result-list screens before showing
            // the calculation screen, then requests matchings for the whole bundle and appends
            // them to the shared list.
            void buyBundleAction(CelebretiesBundleModel bundle, List<PersonModel> celebs)
            {
                bundleDetailsPopup.Close();
                celebsMatchingCalculationScreen.Activate();
                matchedCelebsListScreen.Activate();
                ShowScreen<CelebsMatchingCalculationScreen>();

                APIService.Instance.MakeMatchingWithCelebreties(bundle.Id).Then(matchings =>
                {
                    SharedContent.Instance.MatchingWithCelebretyModels.AddRange(matchings);
                    celebsMatchingCalculationScreen.Init(bundle, matchings);
                }).Catch(HandleError);
            }

            bundleDetailsPopup.MakeMatchingWithAllBundle = (bundle, celebs) =>
            {
                
                // Bundles with a price above zero require a subscription, while free bundles are
                // matched right away; each path logs its own analytics event.
                if(bundle.Price > 0)
                {
                    // Logged before the subscription check, so it counts attempts on paid bundles,
                    // not completed purchases.
                    MessageBroker.Default.Publish(new AnalyticLogMessage(new AnalyticLog() { Key = AppStrings.PAYED_BUNDLE_MATCHED_EVENT_KEY }));
                    void onSuccess()
                    {
                        
                        buyBundleAction(bundle, celebs);
                    }

                    void onFail()
                    {
                        buySubscriptionScreen.Hide();
                    }

                    // The subscription event is published only when the check fails and the
                    // subscription screen is about to open.
                    CheckSubscription(onSuccess, () =>
                    {
                        MessageBroker.Default.Publish(new AnalyticLogMessage(new AnalyticLog() { Key = AppStrings.PAYED_BUNDLE_SUBSCRIPTION_EVENT_KEY }));
                        buySubscriptionScreen.Init(LocalizationService.Instance.GetTextByKey("BuySubscription_CancelationMessage3"), onSuccess, onFail);
                    });
                }
                else 
                {
                    MessageBroker.Default.Publish(new AnalyticLogMessage(new AnalyticLog() { Key = AppStrings.FREE_BUNDLE_MATCHED_EVENT_KEY }));
                    buyBundleAction(bundle, celebs);
                }
            };
        }

        /// <summary>
        /// Moves from the calculation animation to the result list, which is not added to history.
        /// </summary>
        private void CelebsMatchingCalculationScreenSetup() => celebsMatchingCalculationScreen.ShowMatchedCelebsListScreen = (bundle, matchings) =>
                                                                                                                             {
                                                                                                                                 matchedCelebsListScreen.Init(bundle);
                                                                                                                                 ShowScreen<MatchedCelebsListScreen>(false);
                                                                                                                             };

        /// <summary>
        /// The list passes the tapped index and the full list of matches, so the details screen can
        /// move between entries.
        /// </summary>
        private void MatchedCelebsListScreenSetup() => matchedCelebsListScreen.ShowMatchedCelebsDetailsScreen = (index, matches) =>
                                                                                                                {
                                                                                                                    matchedCelebsDetailsScreen.Init(matches, index);
                                                                                                                    ShowScreen<MatchedCelebsDetailsScreen>();
                                                                                                                };

        /// <summary>
        /// Celebrity match details are cached in SharedContent by MatchingId. On a cache hit the
        /// callback runs at once; on a miss it runs only after the request succeeds, and the
        /// response is cached first.
        /// </summary>
        private void MatchedCelebsDetailsScreenSetup() => matchedCelebsDetailsScreen.GetMatchingDetailsWithCelebrety = (matchId, onFinishedAction) =>
                                                                                                                      {
                                                                                                                          var detailedMatching = SharedContent.Instance.CelebretiesMatchings.FirstOrDefault(x => x.MatchingId == matchId);
                                                                                                                          if (detailedMatching == null)
                                                                                                                          {
                                                                                                                              APIService.Instance.GetMatchingDetailsWithCelebrety(matchId)
                                                                                                                                                  .Then(resp =>
                                                                                                                                                   {
                                                                                                                                                       SharedContent.Instance.CelebretiesMatchings.Add(resp);
                                                                                                                                                       onFinishedAction(resp);
                                                                                                                                                   });
                                                                                                                          }
                                                                                                                          else { onFinishedAction(detailedMatching); }
                                                                                                                      };

        private void NatalMapScreenSetup() => natalMapScreen.ShowPresentation = ShowPresentationScreen;

        private void ChatScreenSetup()
        {
            // Opening a channel requires a subscription; when the user buys one from the prompt,
            // the same channel opens afterwards.
            chatScreen.ShowChannelScreen = channel =>
                                          {
                                              // The channel opened is always the one captured from
                                              // the outer lambda; both callers pass that same
                                              // channel anyway.
                                              void haveSubscription(GroupChannel chnl)
                                              {
                                                  channelScreen.Init(channel);
                                                  ShowScreen<ChannelScreen>();
                                              }

                                              void haveNoSubscription() => buySubscriptionScreen.Init(LocalizationService.Instance.GetTextByKey("BuySubscription_CancelationMessage4"), () => { haveSubscription(channel); }, buySubscriptionScreen.Hide);

                                              CheckSubscription(() => haveSubscription(channel), haveNoSubscription);
                                          };

            chatScreen.ShowFindFriendsScreen = () => ShowScreen<FindFriendsScreen>();
        }

        /// <summary>
        /// Turns off raycast blocking on the locker, then turns it back on after the given number
        /// of seconds; with the default of 0 it is turned back on at the next timer tick.
        /// </summary>
        private void BlockInput(float time = 0)
        {
            inputLocker.blocksRaycasts = false;
            Observable.Timer(TimeSpan.FromSeconds(time)).ObserveOnMainThread().Subscribe(_ => inputLocker.blocksRaycasts = true);
        }

        /// <summary>
        /// Calls onSuccess right away when the shared profile already has a subscription; otherwise
        /// it validates a store receipt with the server. Every path ends in exactly one of
        /// onSuccess or onFail, and nothing here sets HasSubscription, so later checks validate
        /// again.
        /// </summary>
        private void CheckSubscription(Action onSuccess, Action onFail)
        {
            if (SharedContent.Instance.UserProfile.HasSubscription)
            {
                onSuccess();
            }
            else
            {
                // Used when the purchase service is missing or its product list fails; it also
                // re-enables the add-person Next button, like HandleError.
                void onPurchaseServiceError()
                {
                    ToastManager.Instance.ShowToast(LocalizationService.Instance.GetTextByKey("IAP_GetSubscriptionInfoErrorMessage"));
                    onFail();
                    addPersonManuallyScreen.ActivateNextButton();
                }

                if (IAPService.Instance == null)
                {
                    onPurchaseServiceError();
                }
                else
                {
                    IAPService.Instance.GetProducts().Then(products =>
                    {
                        // Flows 1 and 2 check the monthly product and every other flow checks the
                        // weekly one; for example, RegistrationFlow 3 uses WeekSubscriptionKey.
                        string subscrID = SharedContent.Instance.UserProfile.RegistrationFlow == 1 || SharedContent.Instance.UserProfile.RegistrationFlow == 2 /*Month subscr. for old flow*/
                                        ? IAPService.Instance.MonthSubscriptionKey : IAPService.Instance.WeekSubscriptionKey;

                        // Takes the last product with the chosen id that has a receipt; when there
                        // is none, an empty receipt string is passed on and the server decides.
                        var product = products.LastOrDefault(x => x.definition.id == subscrID && x.hasReceipt);

                        var receiptData = IAPService.Instance.GetStoreSpecificReceipt(product != null ? product.receipt : string.Empty);

                        APIService.Instance.SendPurchaseData(receiptData).Then(res =>
                        {
                            // Only the server's IsSubscriptionExist decides the outcome, not
                            // whether a local receipt was found.
                            if (res.IsSubscriptionExist) { onSuccess(); }
                            else { onFail(); }
                        }).Catch(e =>
                        {
                            // The localized text is a format string that receives the exception
                            // message before onFail runs.
                            ToastManager.Instance.ShowToast(string.Format(LocalizationService.Instance.GetTextByKey("Api_SubsValidationFailedMessage"), e.Message));
                            onFail();
                        });
                    }).Catch(e => onPurchaseServiceError());
                }
            }
        }

        /// <summary>
        /// Only the first touch counts: a finger going down restores full speed and cancels any
        /// pending throttle, and lifting it schedules the drop after the idle delay.
        /// </summary>
        private void GetTouchInput()
        {
            if (Input.touches.Length == 0)
            {
                return;
            }

            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                // Invoke and CancelInvoke find SetMinRate by its string name, so renaming that
                // method silently stops the throttling.
                CancelInvoke("SetMinRate");
                Application.targetFrameRate = defaultFrameRate;
            }
            else if (touch.phase == TouchPhase.Ended)
            {
                Invoke("SetMinRate", waitInSecBeforeDecreaseFrameRate);
            }
        }

        /// <summary>
        /// While an API request is in progress the drop is postponed by another idle period.
        /// Otherwise the five animated screens listed get 15 fps and all others 5; for example,
        /// lifting a finger on the natal map with no request running gives 15 fps after 20 seconds.
        /// </summary>
        private void SetMinRate()
        {
            if (APIService.IsBusy)
            {
                Invoke("SetMinRate", waitInSecBeforeDecreaseFrameRate);
                return;
            }

            Application.targetFrameRate = Navigator.Instance.CurrentScreen is NatalMapScreen
                                          || Navigator.Instance.CurrentScreen is MatchedCelebsDetailsScreen
                                          || Navigator.Instance.CurrentScreen is PresentationScreen
                                          || Navigator.Instance.CurrentScreen is CelebsMatchingCalculationScreen
                                          || Navigator.Instance.CurrentScreen is MatchingWithPersonScreen
                                            ? natalMapScreensFrameRate
                                            : minFrameRate;
        }

        /// <summary>
        /// Mouse counterpart of the touch handler for the primary button; in the editor this is the
        /// path that drives the throttling, and on devices where touches are also simulated as
        /// mouse events both handlers can run.
        /// </summary>
        private void GetMouseInput()
        {
            if (Input.GetMouseButtonDown(0))
            {
                CancelInvoke("SetMinRate");
                Application.targetFrameRate = defaultFrameRate;
            }
            else if (Input.GetMouseButtonUp(0))
            {

                Invoke("SetMinRate", waitInSecBeforeDecreaseFrameRate);
            }
        }

        #endregion

        #region Utils

        /// <summary>
        /// Shows a user match by id, using the shared cache first and the API on a miss. A loaded
        /// match is cached before it is displayed, and a failed load falls back to the Matching
        /// screen without adding it to history.
        /// </summary>
        private void ShowMatchingDetails(long matchId, int place, bool fromFindFriendsScreen = false)
        {
            // Celebrity matches and matches opened from Find Friends go through the subscription
            // check; users without a subscription still see the screen, but Init receives a third
            // argument of true. For example, a MatchingType of "Celebrity" lowercases to contain
            // "celeb" and is checked, while a null or empty type is not.
            void displayMatch(MatchingWithUserModel m, int p)
            {
                // check if it's a celebrity matching or if we came from the find friends screen
                if ((string.IsNullOrEmpty(m.MatchingType) ? false : m.MatchingType.ToLower().Contains("celeb")) | fromFindFriendsScreen)
                {
                    CheckSubscription(() =>
                    {
                        matchingWithPersonScreen.Init(m, p);
                        ShowScreen<MatchingWithPersonScreen>();
                    },
                    () => 
                    {
                        matchingWithPersonScreen.Init(m, p, true);
                        ShowScreen<MatchingWithPersonScreen>();
                    });
                }
                else
                {
                    matchingWithPersonScreen.Init(m, p);
                    ShowScreen<MatchingWithPersonScreen>();
                }
                
            }

            // Matches are looked up by Id in UsersMatchings; the same list receives matches loaded
            // here and accepted requests, so a match is fetched from the server at most once per
            // session.
            var match = SharedContent.Instance.UsersMatchings.FirstOrDefault(x => x.Id == matchId);
            if (match == null)
            {
                APIService.Instance.GetMatchingWithUser(matchId)
                                    .Then(loadedMatch =>
                                    {
                                        SharedContent.Instance.UsersMatchings.Add(loadedMatch);
                                        displayMatch(loadedMatch, place);
                                    })
                                    .Catch(ex =>
                                    {
                                        ShowScreen<MatchingScreen>(false);
                                    });
            }
            else
            {
                displayMatch(match, place);
            }
        }

        #endregion
    }
}
