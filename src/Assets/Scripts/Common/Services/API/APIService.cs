/*
 * Wraps the app's backend REST calls in promises, as a Unity singleton built on a base web service
 * that owns the request queue and the default headers. Most public calls first run RefreshToken,
 * which rejects when no refresh token is stored, renews an expired access token, or resolves at
 * once; the real request is chained after it. Sign-in and refresh go through
 * SaveAuthenticationInfo, which stamps an expiry, caches the response, writes it to PlayerPrefs
 * and sets the Authorization header that later requests carry. Failures mostly go to the
 * ErrorCatched event, and some calls also reject their returned promise. Loading the profile also
 * gathers coordinates, registers push and advertising ids, and sends stored attribution user ids
 * as match requests.
 */
using Assets.Scripts.Common.Messages;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.API.Models.Horoscope;
using Assets.Scripts.Common.Services.API.Models.Requests;
using Assets.Scripts.Common.Services.API.Models.Responses;
using Assets.Scripts.Common.Services.API.Models.Responses.Base;
using Assets.Scripts.Common.Services.Base;
using Assets.Scripts.UI.Utils.Extensions;
using Newtonsoft.Json;
using RSG;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

namespace Assets.Scripts.Common.Services.API
{
    public class APIService : BaseWebService
    {
        #region Private fields

        private const string BASE_API_URL = "https://backend.example/api";
        private const string MATCHINGS_URL = BASE_API_URL + "/v1/match/";
        private const string MATCH_REQUESTS_URL = BASE_API_URL + "/v1/match_request/";
        private const string CELEB_BUNDLES_URL = BASE_API_URL + "/v1/celeb_package/";
        private const string CELEB_BUNDLES_MATCHING_RESULT_URL = BASE_API_URL + "/v1/celeb_match/";
        private const string MATCHED_CELEB_BUNDLES_URL = BASE_API_URL + "/v1/celeb_package_user/";
        private const string CELEB_URL = BASE_API_URL + "/v1/celeb/";
        private const string HOROSCOPE_URL = BASE_API_URL + "/v1/horoscope/";
        /// <summary>
        /// {0} takes the horoscope id and {1} the sign. The dated variants below continue from {2},
        /// so string.Format there needs the id, the sign, then the date parts in that order.
        /// </summary>
        private const string PREDICTION_URL = BASE_API_URL + "/v1/horoscope_prediction/?horoscope={0}";
        private const string PREDICTION_FOR_SIGN_URL = PREDICTION_URL + "&sign={1}";

        private string _pushNotificationsUrl = BASE_API_URL + "/push_notifications/device/gcm/";
        private string _fbSignUpUrl = BASE_API_URL + "/auth/convert-token/";
        private string _tokenUrl = BASE_API_URL + "/auth/token/";
        private string _userProfileUrl = BASE_API_URL + "/rest-auth/user/";
        private string _emailSignUpUrl = BASE_API_URL + "/rest-auth/registration/";
        private string _resetPasswordUrl = BASE_API_URL + "/rest-auth/password/reset/";
        private string _natalChartUrl = BASE_API_URL + "/v1/astrochart/natal/calculate/";
        private string _synastryUrl = BASE_API_URL + "/v1/astrochart/synastry/calculate/";
        private string _purchaseDataUrl = "https://backend.example/api/v1/user_subscribe/";
        /// <summary>
        /// Both user-match URLs end with "?" so GetUsersForChatting can append its query parameters
        /// directly.
        /// </summary>
        private string _usersForChattingUrl = BASE_API_URL + "/v1/user_match/?";
        private string _usersCountriesUrl = BASE_API_URL + "/v1/user_match_country/?";
        /// <summary>
        /// {0} is the match request id and {1} is the action segment, "match" or "reject", chosen
        /// in ProcessMatchingRequest.
        /// </summary>
        private string _processMatchRequestUrl = MATCH_REQUESTS_URL + "{0}/{1}/";
        private string _markMatchForDashboard = MATCHINGS_URL + "{0}/show_on_dashboard";

        private string _matchCelebBundleByIdUrl = CELEB_BUNDLES_URL + "{0}/buy/";

        /// <summary>
        /// limit=999&amp;offset=0 asks for up to 999 results in one page. No code here requests a
        /// further page.
        /// </summary>
        private string _celebBundlesMatchingResultByPackageUrl = CELEB_BUNDLES_MATCHING_RESULT_URL + "?package={0}&limit=999&offset=0";
        private string _celebMatchingResultDetailsUrl = CELEB_BUNDLES_MATCHING_RESULT_URL + "{0}/";

        private string _matchedCelebBundleByIdUrl = MATCHED_CELEB_BUNDLES_URL + "{0}/";
        private string _celebByIdUrl = CELEB_URL + "?package={0}&limit=999&offset=0";
        private string _celebByPackageIdUrl = CELEB_URL + "?package=";

        private string _horoscopeBySubjectUrl = HOROSCOPE_URL + "?horoscope_subject={0}";
        private string _horoscopeBySubjectAndTypeUrl = HOROSCOPE_URL + "?horoscope_subject={0}&horoscope_type={1}";

        private string HOROSCOPE_SUBJECT_URL = BASE_API_URL + "/v1/horoscope_subject/";
        private string _predictionForSignForFullDateUrl = PREDICTION_FOR_SIGN_URL + "&date__year={2}&date__month={3}&date__day={4}";
        private string _predictionForSignForYearAndMonthUrl = PREDICTION_FOR_SIGN_URL + "&date__year={2}&date__month={3}";
        private string _predictionForSignForWeekUrl = PREDICTION_FOR_SIGN_URL + "&date__year={2}&date__week={3}";
        private string _predictionForSignForYearUrl = PREDICTION_FOR_SIGN_URL + "&date__year={2}";

        /// <summary>
        /// Backing field for AuthInfo. It is filled lazily from PlayerPrefs and replaced on every
        /// sign-in or refresh.
        /// </summary>
        private AuthResponse _authInfo;
        private string _advertID;
        private readonly string _clientId = "YOUR_CLIENT_ID";
        private readonly string _clientSecret = "YOUR_CLIENT_SECRET";
        /// <summary>
        /// Set by GetCoordsCoroutine for the whole location lookup and read by IsBusy.
        /// </summary>
        private bool _isWaitingForGeoLocation;
        /// <summary>
        /// Body for POSTs that carry no fields, such as delete, buy, accept or reject and marking
        /// for the dashboard.
        /// </summary>
        private readonly object _emptyData = new object();
        private readonly string _inviteFriendMediaSource = "invite_friend";

        #endregion

        #region Public properties

        /// <summary>
        /// Assigned in Awake, so IsBusy and every static use need Awake to have run first.
        /// </summary>
        public static APIService Instance { get; private set; }

        public AuthResponse AuthInfo
        {
            get
            {
                // While nothing is cached, each read checks PlayerPrefs again, so a response saved
                // there later is still picked up. With no key the getter returns null.
                if (_authInfo == null && PlayerPrefs.HasKey(AppStrings.AUTH_INFO_KEY))
                    _authInfo = JsonConvert.DeserializeObject<AuthResponse>(PlayerPrefs.GetString(AppStrings.AUTH_INFO_KEY));
                return _authInfo;
            }
            set { _authInfo = value; }
        }

        /// <summary>
        /// True while the base service reports running coroutines or a location lookup is pending.
        /// </summary>
        public static bool IsBusy => Instance.ActiveCoroutines > 0 || Instance._isWaitingForGeoLocation;

        #endregion

        #region Events

        /// <summary>
        /// Passing ErrorCatched to Catch hands over the delegate as it is when the request chain is
        /// built. Handlers subscribed after a call starts are not told about that call's failure.
        /// </summary>
        public event Action<Exception> ErrorCatched;

        #endregion

        #region Unity lifecycle

        private void Awake()
        {
            // Keeps the service, and with it the headers and cached token, alive across scene
            // loads.
            DontDestroyOnLoad(gameObject);

            Instance = this;

            InitQueue(5);

            // Default headers set here go out with every request made through the base service.
            AddHeader("X-PLATFORM", Application.platform.ToString());
            AddHeader("X-APP-VERSION", Application.version);
            AddHeader("X-DEVICE", $"{SystemInfo.deviceModel} : {SystemInfo.operatingSystem}");
            AddHeader("Accept-Language", "en");

            // A stored token is restored even when expired, but the Authorization header is added
            // only while it is still valid. An expired token is renewed by the first RefreshToken
            // call.
            if (PlayerPrefs.HasKey(AppStrings.AUTH_INFO_KEY))
            {
                AuthInfo = JsonConvert.DeserializeObject<AuthResponse>(PlayerPrefs.GetString(AppStrings.AUTH_INFO_KEY));
                if (AuthInfo.ExpireDateUTC > DateTime.UtcNow)
                    AddHeader(AppStrings.AUTHORIZATION_HEADER_KEY, AuthInfo.TokenType + " " + AuthInfo.AccessToken);
            }
        }

        private void OnApplicationFocus(bool focus)
        {
            // On regaining focus with a loaded profile, the advertising id is requested again and
            // resent if it is not empty.
            if (focus && SharedContent.Instance != null && SharedContent.Instance.UserProfile != null)
                GetAndSendAdvertId();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// result carries the Facebook token when isSucced is true and the error text otherwise. In
        /// the failure case it becomes the rejection message.
        /// </summary>
        public IPromise AuthenticateWithFacebook(string result, bool isSucced)
        {
            var promise = new Promise();

            if (!isSucced)
                promise.Reject(new Exception(result));
            else
            {
                // Stored attribution data, if any, travels with the sign-in request.
                var facebookSignInRequest = new FacebookSignInRequest(GetAppsFlyerData())
                {
                    Backend = "facebook",
                    ClientId = _clientId,
                    ClientSecret = _clientSecret,
                    GrantType = "convert_token",
                    Token = result
                };

                // The old bearer header is dropped so it is not sent to the token endpoint.
                // SaveAuthenticationInfo sets the new one on success.
                RemoveHeader(AppStrings.AUTHORIZATION_HEADER_KEY);
                this.Post<AuthResponse>(_fbSignUpUrl, facebookSignInRequest)
                    .Then(ai =>
                    {
                        SaveAuthenticationInfo(ai);
                        promise.Resolve();
                    })
                    .Catch(ErrorCatched);
            }

            return promise;
        }

        /// <summary>
        /// Uses PostJSON for the body, unlike the Facebook flow, which uses Post. On success the
        /// token is saved through SaveAuthenticationInfo.
        /// </summary>
        public IPromise AuthenticateWithEmail(string email, string password)
        {
            var emailSignInRequest = new EmailLoginRequest
            {
                ClientId = _clientId,
                ClientSecret = _clientSecret,
                GrantType = "password",
                Email = email,
                Password = password,
            };

            RemoveHeader(AppStrings.AUTHORIZATION_HEADER_KEY);

            // The server's error body arrives in ex.Message and is parsed as
            // EmailPasswordFailureResponse. If that body is not JSON, the parse throws inside
            // Catch and no message is published. Either way the returned promise is rejected.
            return this.PostJSON<AuthResponse>(_tokenUrl, emailSignInRequest)
                .Then(authInfo => SaveAuthenticationInfo(authInfo))
                .Catch(ex =>
                {
                    MessageBroker.Default.Publish(new WrongCredentialsMessage(JsonConvert.DeserializeObject<EmailPasswordFailureResponse>(ex.Message)));
                    throw ex;
                });
        }

        /// <summary>
        /// Registers a new account by posting to the registration endpoint. It stores no token, so
        /// the caller still needs AuthenticateWithEmail to get an Authorization header.
        /// </summary>
        public IPromise SignInWithEmail(string email, string password)
        {
            var promise = new Promise();

            RemoveHeader(AppStrings.AUTHORIZATION_HEADER_KEY);

            var signUpRequest = new EmailSignUpRequest(GetAppsFlyerData())
            {
                Email = email,
                Password = password,
                ConfirmPassword = password,
            };

            Post(_emailSignUpUrl, signUpRequest)
            .Then(() => promise.Resolve())
            .Catch(ex =>
            {
                EmailPasswordFailureResponse exceptionResp;
                try
                {
                    exceptionResp = JsonConvert.DeserializeObject<EmailPasswordFailureResponse>(ex.Message);
                }
                catch (Exception)
                {
                    // A non-JSON error body becomes a single e-mail error of at most 50
                    // characters. For example, a 120-character body keeps its first 50 characters,
                    // and a 20-character body is kept whole.
                    exceptionResp = new EmailPasswordFailureResponse() { EmailErrors = new[] { ex.Message.Substring(0, Math.Min(50, ex.Message.Length)) } };
                }

                MessageBroker.Default.Publish(new WrongCredentialsMessage(exceptionResp));
                promise.Reject(ex);
            });

            return promise;
        }

        /// <summary>
        /// Order matters: token refresh, then location permission and coordinates, then background
        /// push and advertising registration, then the profile GET with the X-COORD header, then
        /// attribution match requests.
        /// </summary>
        public IPromise<UserProfileModel> GetUserProfile()
        {
            var promise = new Promise<UserProfileModel>();

            RefreshToken()
            .Then(() =>
            {
                return this.RequestPermissions(AndroidPermission.ACCESS_FINE_LOCATION)
                .Then(GetCoords, e => GetCoords());
            })
            .Then(coords =>
            {
                StartCoroutine(WaitForPushNotificationToken());
                GetAndSendAdvertId();

                // X-COORD joins the shared headers, so it is sent with this and every later
                // request until it is replaced.
                AddHeader("X-COORD", coords);

                return this.Get<UserProfileModel>(_userProfileUrl);
            })
            .Then(res =>
            {
                // Runs only after the profile loads, when the token is known to be valid for the
                // match-request POST.
                TrySendNewMatchRequest();
                promise.Resolve(res);
            })
            .Catch(ErrorCatched);

            return promise;
        }

        public IPromise<UserProfileModel> UpdateUserProfile(UserProfileModel profile)
        {
            var promise = new Promise<UserProfileModel>();

            RefreshToken()
            .Then(() => this.Put<UserProfileModel>(_userProfileUrl, new UpdateUserProfileRequest(profile)))
            .Then(res => promise.Resolve(res))
            .Catch(ErrorCatched);

            return promise;
        }

        public IPromise UpdateUserChatMembership(UserProfileModel profile)
        {
            return RefreshToken()
            .Then(() => Put(_userProfileUrl, new UpdateUserChatMembershipRequest(profile)))
            .Catch(ErrorCatched);
        }

        public IPromise<NatalChartModel> GetNatalHoroscope()
        {
            var promise = new Promise<NatalChartModel>();

            // Posts with a null body and unwraps the single Result from the response wrapper.
            RefreshToken()
            .Then(() => this.Post<BaseResponse<NatalChartModel>>(_natalChartUrl, null))
            .Then(res => promise.Resolve(res.Result))
            .Catch(ErrorCatched);

            return promise;
        }

        public IPromise<UserProfileModel> UploadUserAvatar(UserProfileModel profile)
        {
            var promise = new Promise<UserProfileModel>();

            // The upload goes through the base service's PutUpdateAvatar rather than the generic
            // Put.
            RefreshToken()
            .Then(() => PutUpdateAvatar(_userProfileUrl, new UpdateUserProfileAvatarRequest(profile)))
            .Then(res => promise.Resolve(res))
            .Catch(ErrorCatched);

            return promise;
        }

        public IPromise<List<CelebretiesBundleModel>> GetCelebretiesBundles()
        {
            var promise = new Promise<List<CelebretiesBundleModel>>();

            RefreshToken()
            .Then(() => this.Get<BaseResponse<CelebretiesBundleModel>>(CELEB_BUNDLES_URL))
            .Then(res => promise.Resolve(res.Results))
            .Catch(ErrorCatched);

            return promise;
        }

        public IPromise<List<CelebretiesBundleModel>> GetMatchedBundles()
        {
            var promise = new Promise<List<CelebretiesBundleModel>>();

            RefreshToken()
            .Then(() => this.Get<BaseResponse<CelebretiesBundleModel>>(MATCHED_CELEB_BUNDLES_URL))
            .Then(res => promise.Resolve(res.Results))
            .Catch(ErrorCatched);

            return promise;
        }

        public IPromise<List<MatchingRequestModel>> GetMatchingRequestsList()
        {
            var promise = new Promise<List<MatchingRequestModel>>();

            RefreshToken()
                .Then(() => this.Get<BaseResponse<MatchingRequestModel>>(MATCH_REQUESTS_URL))
                .Then(res => promise.Resolve(res.Results))
                .Catch(ErrorCatched);

            return promise;
        }

        /// <summary>
        /// A non-empty url, such as a further page, replaces the default endpoint. The whole
        /// wrapper is returned rather than only Results.
        /// </summary>
        public IPromise<BaseResponse<MatchingWithUserModel>> GetMatchingsWithUsers(string url = null)
        {
            var promise = new Promise<BaseResponse<MatchingWithUserModel>>();

            RefreshToken()
            .Then(() => this.Get<BaseResponse<MatchingWithUserModel>>(string.IsNullOrEmpty(url) ? MATCHINGS_URL : url))
            .Then(res => promise.Resolve(res))
            .Catch(ReportAndReject(promise));

            return promise;
        }

        public IPromise<List<PersonModel>> GetCelebretiesList(long id)
        {
            var promise = new Promise<List<PersonModel>>();

            RefreshToken()
            .Then(() => this.Get<BaseResponse<PersonModel>>(string.Format(_celebByIdUrl, id)))
            .Then(res => promise.Resolve(res.Results))
            .Catch(ReportAndReject(promise));

            return promise;
        }

        public IPromise<MatchingWithUserModel> GetMatchingWithUser(long id)
        {
            // This call has no Catch, so failures reach only the caller and not ErrorCatched.
            return RefreshToken()
            .Then(() => this.Get<MatchingWithUserModel>(MATCHINGS_URL + "/" + id));
        }

        public IPromise<MatchingWithUserModel> MakeMatchingWithUserByData(UserProfileModel model)
        {
            var promise = new Promise<MatchingWithUserModel>();

            RefreshToken()
            .Then(() => this.Post<BaseResponse<MatchingWithUserModel>>(_synastryUrl, new MatchingWithUserByDataRequest(model)))
            .Then(res => promise.Resolve(res.Result))
            .Catch(e => SafetyAction.SafeInvoke(ErrorCatched, e));

            return promise;
        }

        public IPromise<List<MatchingWithCelebretyModel>> MakeMatchingWithCelebreties(long bundleId)
        {
            var promise = new Promise<List<MatchingWithCelebretyModel>>();

            RefreshToken()
            .Then(() => this.Post<BaseResponse<MatchingWithCelebretyModel>>(string.Format(_matchCelebBundleByIdUrl, bundleId), _emptyData))
            .Then(res => promise.Resolve(res.Results))
            .Catch(ErrorCatched);

            return promise;
        }

        public IPromise<List<HoroscopeSubjectModel>> GetHoroscopeSubjects()
        {
            var promise = new Promise<List<HoroscopeSubjectModel>>();

            RefreshToken()
            .Then(() => this.Get<BaseResponse<HoroscopeSubjectModel>>(HOROSCOPE_SUBJECT_URL))
            .Then(res => promise.Resolve(res.Results))
            .Catch(ErrorCatched);

            return promise;
        }

        public IPromise<List<HoroscopeModel>> GetHoroscopes()
        {
            var promise = new Promise<List<HoroscopeModel>>();

            RefreshToken()
            .Then(() => this.Get<BaseResponse<HoroscopeModel>>(HOROSCOPE_URL))
            .Then(res => promise.Resolve(res.Results))
            .Catch(ErrorCatched);

            return promise;
        }

        /// <summary>
        /// periodIndex 0 asks for one day, 1 for an ISO week and 2 for a year and month. Any other
        /// value leaves url empty and that empty string is requested. For example, index 2 with
        /// horoscope 3 and sign "Leo" fills {0}=3, {1}=leo, {2}=year, {3}=month.
        /// </summary>
        public IPromise<List<HoroscopePredictionModel>> GetPrediction(int periodIndex, long horoscopeId, string signName, DateTime date)
        {
            var url = string.Empty;

            switch (periodIndex)
            {
                case 0:
                    url = string.Format(_predictionForSignForFullDateUrl, horoscopeId, signName.ToLower(), date.Year, date.Month, date.Day);
                    break;
                case 1:
                    url = string.Format(_predictionForSignForWeekUrl, horoscopeId, signName.ToLower(), date.Year, date.GetIso8601WeekOfYear());
                    break;
                case 2:
                    url = string.Format(_predictionForSignForYearAndMonthUrl, horoscopeId, signName.ToLower(), date.Year, date.Month);
                    break;
            }

            var promise = new Promise<List<HoroscopePredictionModel>>();

            RefreshToken()
            .Then(() => this.Get<BaseResponse<HoroscopePredictionModel>>(url))
            .Then(res => promise.Resolve(res.Results))
            .Catch(ErrorCatched);

            return promise;
        }

        public IPromise<KeyValuePair<string, string>> ResetPassword(string email)
        {
            // The e-mail goes in the request body as a form field. This call needs no token,
            // because the user is signed out when resetting a password.
            var form = new Dictionary<string, string>() { { "email", email } };

            return this.Post<KeyValuePair<string, string>>(_resetPasswordUrl, form);
        }

        public IPromise<List<MatchingWithCelebretyModel>> GetMatchingsForBundle(long bundleId)
        {
            var promise = new Promise<List<MatchingWithCelebretyModel>>();

            RefreshToken()
            .Then(() => this.Get<BaseResponse<MatchingWithCelebretyModel>>(string.Format(_celebBundlesMatchingResultByPackageUrl, bundleId)))
            .Then(res => promise.Resolve(res.Results))
            .Catch(ReportAndReject(promise));

            return promise;
        }

        public IPromise<MatchingDetailsWithCelebretyResponse> GetMatchingDetailsWithCelebrety(long matchId)
        {
            var promise = new Promise<MatchingDetailsWithCelebretyResponse>();

            RefreshToken()
            .Then(() => this.Get<MatchingDetailsWithCelebretyResponse>(string.Format(_celebMatchingResultDetailsUrl, matchId)))
            .Then(res => promise.Resolve(res))
            .Catch(ErrorCatched);

            return promise;
        }

        public IPromise<MatchingWithUserModel> ProcessMatchingRequest(long matchRequestId, bool isAccept)
        {
            var promise = new Promise<MatchingWithUserModel>();

            RefreshToken()
            .Then(() => this.Post<BaseResponse<MatchingWithUserModel>>(string.Format(_processMatchRequestUrl, matchRequestId, isAccept ? "match" : "reject"), _emptyData))
            .Then(res => promise.Resolve(res.Result))
            .Catch(ErrorCatched);

            return promise;
        }

        public IPromise RemoveMatching(long matchId)
        {
            var promise = new Promise();

            RefreshToken()
            .Then(() => Post($"{MATCHINGS_URL}{matchId}/delete/", _emptyData))
            .Then(() => promise.Resolve())
            .Catch(ErrorCatched);

            return promise;
        }

        public IPromise<ExistSubscriptionResponse> SendPurchaseData(object receipt)
        {
            // The receipt is wrapped as {"data": receipt}. With no Catch, failures reach only the
            // caller.
            return RefreshToken()
            .Then(() => PostJSON<ExistSubscriptionResponse>(_purchaseDataUrl, new { data = receipt }));
        }

        public IPromise<List<PersonModel>> GetUsersForChatting(string countryCode, int gender, int minAge, int maxAge, int pageSize = 20, int offset = 0)
        {
            // Age goes as a "min-max" range, so minAge 18 and maxAge 30 give "age=18-30". To page,
            // call again with offset increased by pageSize, for example 20 then 40.
            var url = $"{_usersForChattingUrl}current_country={countryCode}&gender={gender}&limit={pageSize}&offset={offset}&age={minAge}-{maxAge}";
            return RefreshToken()
            .Then(() => this.Get<BaseResponse<PersonModel>>(url))
            .Then(x => x.Results);
        }

        public IPromise<List<CountriesModel>> GetUsersCountries()
        {
            return RefreshToken()
            .Then(() => this.Get<BaseResponse<CountriesModel>>(_usersCountriesUrl))
            .Then(resp => resp.Results.Where(x => x.Country != null).ToList());
        }

        /// <summary>
        /// A failure goes to ErrorCatched, as in the other requests, and also rejects the promise
        /// the caller waits on.
        /// </summary>
        private Action<Exception> ReportAndReject(IRejectable promise) => ex =>
        {
            ErrorCatched(ex);
            promise.Reject(ex);
        };

        /// <summary>
        /// Expiry is checked only when the promise is created. A token saved with ExpiresIn 3600 at
        /// time T is renewed on the first call after T plus 3600 seconds, and calls before then
        /// resolve without any request.
        /// </summary>
        public IPromise RefreshToken()
        {
            return new Promise(
                (resolve, reject) =>
                {
                    // No stored refresh token means the user never signed in or the saved data
                    // holds none, so callers get a TokenException.
                    if (AuthInfo?.RefreshToken == null)
                    {
                        reject(new TokenException());
                        return;
                    }

                    if (AuthInfo.ExpireDateUTC < DateTime.UtcNow)
                    {
                        var refreshTokenRequest = new RefreshTokenRequest
                        {
                            ClientId = _clientId,
                            ClientSecret = _clientSecret,
                            GrantType = "refresh_token",
                            RefreshToken = AuthInfo.RefreshToken,
                        };


                        // The expired bearer header is removed before the refresh POST so it is
                        // not sent with that request.
                        RemoveHeader(AppStrings.AUTHORIZATION_HEADER_KEY);

                        this.Post<AuthResponse>(_tokenUrl, refreshTokenRequest)
                        .Then(authInfoJson =>
                        {
                            SaveAuthenticationInfo(authInfoJson);
                            resolve();
                        })
                        .Catch(reject);
                    }
                    else
                        resolve();
                }
            );
        }

        public IPromise MarkMatchingForDashboard(long id)
        {
            return RefreshToken()
            .Then(() => Post(string.Format(_markMatchForDashboard, id), _emptyData));
        }

        /// <summary>
        /// Open-attribution data takes priority. When it yields a user id, the request is sent and
        /// conversion data is not checked. A stored key is deleted only when the server answers
        /// true, so a false answer or failure leaves it for the next profile load.
        /// </summary>
        public void TrySendNewMatchRequest()
        {
            if (PlayerPrefs.HasKey(AppStrings.AF_OPEN_ATTRIBUTION_DATA_KEY))
            {
                try
                {
                    var reqDataLocal = JsonConvert.DeserializeObject<AFOpenAttributionData>(PlayerPrefs.GetString(AppStrings.AF_OPEN_ATTRIBUTION_DATA_KEY));
                    if (reqDataLocal != null)
                    {
                        reqDataLocal.DeepInit();

                        if (!string.IsNullOrEmpty(reqDataLocal.UserId))
                        {
                            SendUserIdFromAppsFlyerDataForMakingMatchRequest(reqDataLocal.UserId)
                                .Then(success =>
                                {
                                    if (success)
                                        PlayerPrefs.DeleteKey(AppStrings.AF_OPEN_ATTRIBUTION_DATA_KEY);
                                });

                            return;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            if (PlayerPrefs.HasKey(AppStrings.AF_CONVERSION_DATA_KEY))
            {
                try
                {
                    var reqDataLocal = JsonConvert.DeserializeObject<AFConversionData>(PlayerPrefs.GetString(AppStrings.AF_CONVERSION_DATA_KEY));
                    if (reqDataLocal != null && !string.IsNullOrEmpty(reqDataLocal.User_uuid))
                    {
                        SendUserIdFromAppsFlyerDataForMakingMatchRequest(reqDataLocal.User_uuid)
                            .Then(success =>
                            {
                                if (success)
                                    PlayerPrefs.DeleteKey(AppStrings.AF_CONVERSION_DATA_KEY);
                            });
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Waits 5 seconds, then polls once a second with no upper limit until Firebase has a
        /// token. Each GetUserProfile call starts another such coroutine.
        /// </summary>
        private IEnumerator WaitForPushNotificationToken()
        {
            yield return new WaitForSeconds(5);
            while (string.IsNullOrEmpty(FirebaseService.NotificationsToken))
                yield return new WaitForSeconds(1);

            SendPushTokenAndAdvertId();
        }

        /// <summary>
        /// Called both after the push token arrives and after a non-empty advertising id, so the
        /// registration can be posted twice, each time with the values known then. Nulls become
        /// empty strings, and the POST's result is not observed.
        /// </summary>
        private void SendPushTokenAndAdvertId()
        {
            var pushNotificationRegistrationRequest = new PushNotificationRegistrationRequest
            {
                CloudMessageType = "FCM",
                DeviceToken = FirebaseService.NotificationsToken ?? string.Empty,
                AdvertisingId = _advertID ?? ""
            };

            PostJSON(_pushNotificationsUrl, pushNotificationRegistrationRequest);

            MessageBroker.Default.Publish(new LogToFileMessage("PUSH_TOKEN: " + pushNotificationRegistrationRequest.DeviceToken
                + "\n\tGOOGLE_ADVERT_ID: " + pushNotificationRegistrationRequest.AdvertisingId
                + "\n\tAPPLE_IDFA: " + pushNotificationRegistrationRequest.IDFA));
        }

        private Promise<string> GetCoords()
        {
            var promise = new Promise<string>();
            StartCoroutine(GetCoordsCoroutine(promise));
            return promise;
        }

        private IEnumerator GetCoordsCoroutine(IPendingPromise<string> promise)
        {
            _isWaitingForGeoLocation = true;

            Input.location.Start();

            // Waits up to 15 one-second steps while the service is still initializing. The promise
            // then resolves with lastData whatever the final status is.
            for (var maxWait = 15; Input.location.status == LocationServiceStatus.Initializing && maxWait > 0; --maxWait)
                yield return new WaitForSeconds(1);

            // Coordinates are sent as "latitude:longitude", for example "52.5:13.4", whatever the
            // device's culture.
            promise.Resolve(FormattableString.Invariant($"{Input.location.lastData.latitude}:{Input.location.lastData.longitude}"));

            // Location updates are stopped right after the single reading is taken.
            Input.location.Stop();

            _isWaitingForGeoLocation = false;
            yield return new WaitForEndOfFrame();
        }

        private void GetAndSendAdvertId()
        {
            Application.RequestAdvertisingIdentifierAsync(
                (id, trackingEnabled, msg) =>
                {
                    // The id is kept even when empty. An empty id only logs why, with a fixed
                    // message when tracking is disabled, and sends nothing.
                    _advertID = id ?? string.Empty;
                    if (string.IsNullOrEmpty(id))
                    {
                        var logMsg = trackingEnabled
                            ? msg
                            : "AdvID tracking disabled in device's Settings";
                        MessageBroker.Default.Publish(new LogToFileMessage(logMsg));
                    }
                    else
                        SendPushTokenAndAdvertId();
                });
        }

        private void SaveAuthenticationInfo(AuthResponse res)
        {
            // ExpiresIn is in seconds, so 36000 sets the expiry ten hours from now. Storing the
            // response in PlayerPrefs lets Awake restore it on the next launch.
            res.ExpireDateUTC = DateTime.UtcNow.AddSeconds(res.ExpiresIn);
            AuthInfo = res;
            PlayerPrefs.SetString(AppStrings.AUTH_INFO_KEY, JsonConvert.SerializeObject(res));
            AddHeader(AppStrings.AUTHORIZATION_HEADER_KEY, res.TokenType + " " + res.AccessToken);
        }

        /// <summary>
        /// Open-attribution data is preferred, conversion data is used only when it is absent, and
        /// an empty AppsFlyerData is returned when neither is stored. Parse errors propagate,
        /// unlike in TrySendNewMatchRequest.
        /// </summary>
        private AppsFlyerData GetAppsFlyerData()
        {
            var data = new AppsFlyerData();

            if (PlayerPrefs.HasKey(AppStrings.AF_OPEN_ATTRIBUTION_DATA_KEY))
            {
                var reqDataLocal = JsonConvert.DeserializeObject<AFOpenAttributionData>(PlayerPrefs.GetString(AppStrings.AF_OPEN_ATTRIBUTION_DATA_KEY));

                data.SetData(reqDataLocal);

                return data;
            }

            if (PlayerPrefs.HasKey(AppStrings.AF_CONVERSION_DATA_KEY))
            {
                var reqDataLocal = JsonConvert.DeserializeObject<AFConversionData>(PlayerPrefs.GetString(AppStrings.AF_CONVERSION_DATA_KEY));

                data.SetData(reqDataLocal);

                return data;
            }
            return data;
        }

        /// <summary>
        /// Posts {"id": id} to the match request "new" path and resolves with the server's boolean
        /// Result. TrySendNewMatchRequest uses it to decide whether to clear stored attribution
        /// data.
        /// </summary>
        public IPromise<bool> SendUserIdFromAppsFlyerDataForMakingMatchRequest(string id)
        {
            return RefreshToken()
            .Then(() => PostJSON<BaseResponse<bool>>(MATCH_REQUESTS_URL + "new", new { id }))
            .Then(resp => resp.Result);
        }

        #endregion
    }
}
