/*
 * Drives Facebook login through the Facebook Unity SDK. Awake initializes the SDK on first use, or
 * only reports app activation when it is already initialized. LogIn asks for the listed read
 * permissions. The result reaches OnLoginFnished either as the access token string with true or as
 * the error text with false. GetUserInfo queries the Graph API for the profile fields in
 * userInfoUrl.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common.Services.Facebook.Models;
using Facebook.Unity;
using UnityEngine;

namespace Assets.Scripts.Common.Services.Facebook
{
    public class FacebookService : MonoBehaviour
    {
        public Action<string, bool> OnLoginFnished { get; set; }

        private readonly List<string> permissions = new List<string>
        {
            "public_profile",
            "email",
            "user_age_range"
        };

        private readonly string userInfoUrl = "me?fields=first_name,last_name,email,picture,birthday,age_range,hometown,location";

        public static FacebookService Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            if (!FB.IsInitialized)
            {
                FB.Init(InitCallback, OnHideUnity);
            }
            else
            {
                FB.ActivateApp();
            }
        }

        public void LogIn()
        {
            FB.LogInWithReadPermissions(permissions, AuthCallback);
        }

        /// <summary>
        /// OnLoginFnished is invoked without a null check, so it must be assigned before LogIn is
        /// called.
        /// </summary>
        private void AuthCallback(ILoginResult result)
        {
            if (result.AccessToken != null)
                OnLoginFnished(result.AccessToken.TokenString, true);
            else
                OnLoginFnished(result.Error, false);
        }

        /// <summary>
        /// Does nothing when no user is logged in; otherwise it only logs the raw Graph response.
        /// </summary>
        public void GetUserInfo(Action<FBUserModel> successAction = null)
        {
            if (FB.IsLoggedIn)
            {
                FB.API(userInfoUrl, HttpMethod.GET, graphResult =>
                {
                    print("FACEBOOK INFO \n" + graphResult.RawResult);
                });
            }
        }

        private void InitCallback()
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                print("Failed to Initialize the Facebook SDK");
            }
        }

        /// <summary>
        /// The SDK calls this when its own UI covers or uncovers the game. A timeScale of 0 halts
        /// time-scaled updates and physics until it is set back to 1.
        /// </summary>
        private void OnHideUnity(bool isGameShown)
        {
            if (!isGameShown)
            {
                // Pause the game - we will need to hide
                Time.timeScale = 0;
            }
            else
            {
                // Resume the game - we're getting focus again
                Time.timeScale = 1;
            }
        }
    }
}
