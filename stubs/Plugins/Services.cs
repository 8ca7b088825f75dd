// Plain stand-ins for outside services that are not rebuilt: Facebook.Unity (a login whose token names
// a stand-in account), AppsFlyer, UniAndroidPermission, NativeCamera, Firebase Messaging (a token and a
// way to deliver a push), and the missing files of vendored plugins (Kakera.IPicker, Fabric's Utils).
// Settings: FACEBOOK_STANDIN_ACCOUNT (default "fb-user"), FACEBOOK_STANDIN_CANCEL=1 cancels the login,
// ANDROID_PERMISSIONS=denied refuses permissions, NATIVE_CAMERA_IMAGE names the picture file.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>
    /// Every answer comes from environment variables or fixed values rather than from a device or a
    /// network, and each callback is posted to the next frame through EngineLoop.Post.
    /// </summary>
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { }

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId) { TokenString = tokenString; UserId = userId; }
        public string TokenString { get; }
        public string UserId { get; }
    }

    internal class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public static class FB
    {
        private static string Account => Environment.GetEnvironmentVariable("FACEBOOK_STANDIN_ACCOUNT") ?? "fb-user";
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) EngineLoop.Post(() => onInitComplete());
        }

        /// <summary>
        /// This only writes to the Unity log; unlike the Facebook SDK, it sends no app-activation
        /// event.
        /// </summary>
        public static void ActivateApp() => Debug.Log("FB.ActivateApp");

        /// <summary>Answers with a token that names the stand-in account: "standin-fb:&lt;account&gt;".</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            var cancel = Environment.GetEnvironmentVariable("FACEBOOK_STANDIN_CANCEL") == "1";
            IsLoggedIn = !cancel;
            var result = cancel
                ? new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" }
                : new Result { AccessToken = new AccessToken("standin-fb:" + Account, Account), RawResult = "{\"user_id\":\"" + Account + "\"}" };
            if (callback != null) EngineLoop.Post(() => callback(result));
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            var result = IsLoggedIn
                ? new Result { RawResult = "{\"id\":\"" + Account + "\",\"name\":\"" + Account + "\"}" }
                : new Result { Error = "Not logged in" };
            if (callback != null) EngineLoop.Post(() => callback(result));
        }
    }
}

public static class AppsFlyer
{
    /// <summary>
    /// The id is derived from the Unity device identifier, whereas the AppsFlyer SDK issues its own
    /// id.
    /// </summary>
    public static string getAppsFlyerId() => "af-" + SystemInfo.deviceUniqueIdentifier;
}

public enum AndroidPermission { ACCESS_COARSE_LOCATION, ACCESS_FINE_LOCATION, CAMERA, READ_EXTERNAL_STORAGE, WRITE_EXTERNAL_STORAGE }

public class UniAndroidPermission : MonoBehaviour
{
    internal static bool Granted => Environment.GetEnvironmentVariable("ANDROID_PERMISSIONS") != "denied";

    public static bool IsPermitted(AndroidPermission permission) => Granted;

    /// <summary>
    /// No system dialog is shown and onDenyAndNeverAskAgain is never called; the answer depends on
    /// ANDROID_PERMISSIONS alone.
    /// </summary>
    public static void RequestPermission(AndroidPermission permission, Action onAllow = null, Action onDeny = null, Action onDenyAndNeverAskAgain = null)
    {
        Debug.Log("UniAndroidPermission.RequestPermission " + permission);
        var answer = Granted ? onAllow : onDeny;
        if (answer != null) EngineLoop.Post(answer);
    }
}

public static class NativeCamera
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }
    public delegate void CameraCallback(string path);

    public static Permission CheckPermission() => UniAndroidPermission.Granted ? Permission.Granted : Permission.ShouldAsk;
    public static Permission RequestPermission() => UniAndroidPermission.Granted ? Permission.Granted : Permission.Denied;

    /// <summary>The picture is the file NATIVE_CAMERA_IMAGE names; without it the user cancelled (null path).</summary>
    public static Permission TakePicture(CameraCallback callback, int maxSize = -1)
    {
        var permission = RequestPermission();
        if (permission == Permission.Granted)
        {
            var path = Environment.GetEnvironmentVariable("NATIVE_CAMERA_IMAGE");
            EngineLoop.Post(() => callback(string.IsNullOrEmpty(path) ? null : path));
        }
        return permission;
    }
}

namespace Firebase.Messaging
{
    public class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token) { Token = token; }
        public string Token { get; }
    }

    public class FirebaseNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
    }

    public class FirebaseMessage
    {
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
        public FirebaseNotification Notification { get; set; }
        /// <summary>True when the user opened the app from the notification, false when it arrived in the foreground.</summary>
        public bool NotificationOpened { get; set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
        public FirebaseMessage Message { get; }
    }

    public static class FirebaseMessaging
    {
        private static event EventHandler<TokenReceivedEventArgs> tokenReceived;
        public static string Token { get; } = "standin-fcm-" + Guid.NewGuid().ToString("N");

        /// <summary>A new subscriber is handed the device token on the next frame, as the service would.</summary>
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                tokenReceived += value;
                EngineLoop.Post(() => value(null, new TokenReceivedEventArgs(Token)));
            }
            remove => tokenReceived -= value;
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>Delivers a push to the app as the device would, on the next frame.</summary>
        public static void Deliver(FirebaseMessage message) =>
            EngineLoop.Post(() => MessageReceived?.Invoke(null, new MessageReceivedEventArgs(message)));
    }
}

namespace Kakera
{
    public interface IPicker
    {
        void Show(string title, string outputFileName, int maxSize);
    }
}

namespace Fabric.Internal.Runtime
{
    public static class Utils
    {
        public static void Log(string kit, string message) => Debug.Log("[" + kit + "] " + message);
    }
}
