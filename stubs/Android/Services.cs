// Stand-in for the Google Play services (sign-in, ads), Facebook and Firebase bindings. The sign-in
// screens are system screens the phone answers; no ad network exists here, so every ad ends in no-fill.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Gms.Common
{
	public class ConnectionResult : Java.Lang.Object
	{
		public const int Success = 0;
		public ConnectionResult(int errorCode) { ErrorCode = errorCode; }
		public int ErrorCode { get; }
		/// <summary>
		/// This is fixed at false, so every connection error here has no resolution.
		/// </summary>
		public bool HasResolution => false;
		public void StartResolutionForResult(Activity activity, int requestCode) { activity.StartActivityForResult(new Intent("com.google.android.gms.RESOLVE"), requestCode); }
		public override string ToString() { return "ConnectionResult{statusCode=" + ErrorCode + "}"; }
	}

	public class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
		/// <summary>
		/// This always reports success, whatever the device holds.
		/// </summary>
		public int IsGooglePlayServicesAvailable(Context context) { return ConnectionResult.Success; }
		public void MakeGooglePlayServicesAvailable(Activity activity) { }
		public Dialog GetErrorDialog(Activity activity, int errorCode, int requestCode)
		{
			return new AlertDialog.Builder(activity).SetTitle("Google Play services").SetMessage("Error " + errorCode).Create();
		}
	}
}

namespace Android.Gms.Common.Apis
{
	public class Api : Java.Lang.Object { }

	public class Statuses : Java.Lang.Object
	{
		public Statuses(int code, string message) { StatusCode = code; StatusMessage = message; }
		public int StatusCode { get; }
		public string StatusMessage { get; }
	}

	public class GoogleApiClient : Java.Lang.Object
	{
		Action<Bundle> onConnected;
		public bool IsConnected { get; private set; }
		public bool IsConnecting => false;

		/// <summary>
		/// This connects at once and cannot fail, so any listener passed to
		/// AddOnConnectionFailedListener is never called; the connected callback runs on the main
		/// looper with a null bundle, whereas the real client connects asynchronously and can
		/// report failure.
		/// </summary>
		public void Connect()
		{
			IsConnected = true;
			var callback = onConnected;
			if (callback != null)
				Looper.MainLooper.Post(() => callback(null));
		}

		public void Disconnect() { IsConnected = false; }

		public class Builder
		{
			readonly GoogleApiClient client = new GoogleApiClient();
			public Builder(Context context) { }
			/// <summary>
			/// The API and options are ignored here; the built client is the same whichever APIs
			/// are added.
			/// </summary>
			public Builder AddApi(Api api, Android.Gms.Auth.Api.SignIn.GoogleSignInOptions options) { return this; }
			public Builder AddConnectionCallbacks(Action<Bundle> onConnected) { client.onConnected = onConnected; return this; }
			public Builder AddOnConnectionFailedListener(Action<ConnectionResult> onFailed) { return this; }
			public GoogleApiClient Build() { return client; }
		}
	}
}

namespace Android.Gms.Auth.Api
{
	using Android.Gms.Auth.Api.SignIn;
	using Android.Gms.Common.Apis;

	public static class Auth
	{
		public static readonly Api GOOGLE_SIGN_IN_API = new Api();
		public static GoogleSignInApi GoogleSignInApi { get; } = new GoogleSignInApi();
	}

	public class GoogleSignInApi
	{
		public const string SignInAction = "com.google.android.gms.auth.GOOGLE_SIGN_IN";

		public Intent GetSignInIntent(GoogleApiClient client) { return new Intent(SignInAction); }

		/// <summary>Reads the account the sign-in screen gave, or its status code (12501 for a cancel).</summary>
		public GoogleSignInResult GetSignInResultFromIntent(Intent data)
		{
			var extras = data?.Extras;
			if (extras != null && extras.GetString("id") != null)
				return new GoogleSignInResult(new Statuses(0, null), new GoogleSignInAccount(extras.GetString("id"), extras.GetString("name"), extras.GetString("email")));
			int code = extras == null ? 12501 : extras.GetInt("status");
			return new GoogleSignInResult(new Statuses(code, extras?.GetString("message")), null);
		}

		/// <summary>
		/// Only the connection check is kept here: nothing is signed out, and no pending result is
		/// returned as the library does.
		/// </summary>
		public void SignOut(GoogleApiClient client)
		{
			if (!client.IsConnected)
				throw new Java.Lang.IllegalStateException("GoogleApiClient is not connected yet.");
		}
	}
}

namespace Android.Gms.Auth.Api.SignIn
{
	using Android.Gms.Common.Apis;

	public class GoogleSignInOptions : Java.Lang.Object
	{
		public static readonly GoogleSignInOptions DefaultSignIn = new GoogleSignInOptions();

		public class Builder
		{
			public Builder(GoogleSignInOptions options) { }
			/// <summary>
			/// RequestId and RequestEmail have no effect here, and Build gives fresh options that
			/// ignore the options passed to the constructor.
			/// </summary>
			public Builder RequestId() { return this; }
			public Builder RequestEmail() { return this; }
			public GoogleSignInOptions Build() { return new GoogleSignInOptions(); }
		}
	}

	public class GoogleSignInAccount : Java.Lang.Object
	{
		public GoogleSignInAccount(string id, string displayName, string email) { Id = id; DisplayName = displayName; Email = email; }
		public string Id { get; }
		public string DisplayName { get; }
		public string Email { get; }
	}

	public class GoogleSignInResult : Java.Lang.Object
	{
		public GoogleSignInResult(Statuses status, GoogleSignInAccount account) { Status = status; SignInAccount = account; }
		public Statuses Status { get; }
		public GoogleSignInAccount SignInAccount { get; }
		public bool IsSuccess => SignInAccount != null;
	}
}

namespace Android.Gms.Ads
{
	public static class MobileAds
	{
		/// <summary>
		/// Initialize does nothing in this stub.
		/// </summary>
		public static void Initialize(Context context, string applicationId) { }
	}

	public class AdSize : Java.Lang.Object
	{
		public static readonly AdSize SmartBanner = new AdSize();
	}

	public class AdListener : Java.Lang.Object
	{
		public virtual void OnAdFailedToLoad(int errorCode) { }
		public virtual void OnAdLoaded() { }
	}

	public class AdRequest : Java.Lang.Object
	{
		public const string DeviceIdEmulator = "B3EEABB8EE11C2BE770B684D95219ECB";
		public const int ErrorCodeNoFill = 3;

		public class Builder
		{
			/// <summary>
			/// The test device id is ignored here.
			/// </summary>
			public Builder AddTestDevice(string deviceId) { return this; }
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	/// <summary>A banner: no ad network is reachable, so each request ends in no-fill.</summary>
	public class AdView : Android.Views.ViewGroup
	{
		public AdView(Context context) : base(context) { }
		public AdSize AdSize { get; set; }
		public string AdUnitId { get; set; }
		public AdListener AdListener { get; set; }
		public string State { get; private set; } = "no request";

		public void LoadAd(AdRequest request)
		{
			State = "loading";
			Looper.MainLooper.Post(() => {
				State = "no ad (error " + AdRequest.ErrorCodeNoFill + ")";
				AdListener?.OnAdFailedToLoad(AdRequest.ErrorCodeNoFill);
			});
		}
	}
}

namespace Xamarin.Facebook
{
	public static class FacebookSdk
	{
		/// <summary>
		/// SdkInitialize does nothing in this stub.
		/// </summary>
		public static void SdkInitialize(Context context) { }
	}

	public class FacebookException : Exception
	{
		public FacebookException(string message) : base(message) { }
	}

	public interface IFacebookCallback
	{
		void OnSuccess(Java.Lang.Object result);
		void OnCancel();
		void OnError(FacebookException error);
	}

	public interface ICallbackManager
	{
		bool OnActivityResult(int requestCode, int resultCode, Intent data);
	}

	/// <summary>Hands each activity result to the callback registered for its request code.</summary>
	public class CallbackManager : Java.Lang.Object, ICallbackManager
	{
		internal readonly Dictionary<int, Action<int, Intent>> callbacks = new Dictionary<int, Action<int, Intent>>();

		public bool OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			if (!callbacks.TryGetValue(requestCode, out var callback))
				return false;
			callback(resultCode, data);
			return true;
		}
	}

	public static class CallbackManagerFactory
	{
		public static ICallbackManager Create() { return new CallbackManager(); }
	}

	/// <summary>The profile the login screen gave.</summary>
	public class AccessToken : Java.Lang.Object
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		internal readonly Dictionary<string, string> profile = new Dictionary<string, string>();
	}

	public class FacebookRequestError : Java.Lang.Object
	{
		public FacebookRequestError(string message) { Message = message; }
		public string Message { get; }
		public override string ToString() { return "{FacebookRequestError: " + Message + "}"; }
	}

	public class GraphResponse : Java.Lang.Object
	{
		public GraphResponse(FacebookRequestError error) { Error = error; }
		public FacebookRequestError Error { get; }
	}

	public class GraphRequest : Java.Lang.Object
	{
		AccessToken token;
		IGraphJSONObjectCallback callback;

		public interface IGraphJSONObjectCallback
		{
			void OnCompleted(Org.Json.JSONObject responseData, GraphResponse response);
		}

		public Bundle Parameters { get; set; }

		public static GraphRequest NewMeRequest(AccessToken token, IGraphJSONObjectCallback callback)
		{
			return new GraphRequest { token = token, callback = callback };
		}

		/// <summary>Answers on the main thread with the fields asked for that the profile holds.</summary>
		public void ExecuteAsync()
		{
			var fields = (Parameters?.GetString("fields") ?? "id,name").Split(',');
			Looper.MainLooper.Post(() => {
				if (token == null) {
					callback.OnCompleted(null, new GraphResponse(new FacebookRequestError("An active access token must be used")));
					return;
				}
				var data = new Dictionary<string, string>();
				foreach (var field in fields)
					if (token.profile.TryGetValue(field, out var value))
						data[field] = value;
				callback.OnCompleted(new Org.Json.JSONObject(data), new GraphResponse(null));
			});
		}
	}
}

namespace Xamarin.Facebook.AppEvents
{
	public static class AppEventsLogger
	{
		/// <summary>
		/// ActivateApp logs no event in this stub.
		/// </summary>
		public static void ActivateApp(Context context) { }
	}
}

namespace Xamarin.Facebook.Login
{
	public class LoginResult : Java.Lang.Object
	{
		public LoginResult(AccessToken token) { AccessToken = token; }
		public AccessToken AccessToken { get; }
	}

	public class LoginManager : Java.Lang.Object
	{
		public const string LoginAction = "com.facebook.LOGIN";
		public const int RequestCode = 64206;

		public static LoginManager Instance { get; } = new LoginManager();

		/// <summary>The login screen's answer: an id and name make a token, an "error" extra an error, else a cancel.</summary>
		public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback)
		{
			((CallbackManager)callbackManager).callbacks[RequestCode] = (resultCode, data) => {
				var extras = data?.Extras;
				if (extras != null && extras.GetString("error") != null) {
					callback.OnError(new FacebookException(extras.GetString("error")));
				} else if (resultCode == (int)Result.Ok && extras != null && extras.GetString("id") != null) {
					var token = new AccessToken();
					foreach (var key in extras.KeySet)
						token.profile[key] = extras.GetString(key);
					AccessToken.CurrentAccessToken = token;
					callback.OnSuccess(new LoginResult(token));
				} else {
					callback.OnCancel();
				}
			};
		}

		public void LogInWithReadPermissions(Activity activity, IList<string> permissions)
		{
			var intent = new Intent(LoginAction);
			intent.PutExtra("permissions", string.Join(",", permissions));
			activity.StartActivityForResult(intent, RequestCode);
		}

		public void LogOut() { AccessToken.CurrentAccessToken = null; }
	}
}

namespace Firebase.Iid
{
	/// <summary>Keeps the token; a new one starts the app's INSTANCE_ID_EVENT service.</summary>
	public class FirebaseInstanceId : Java.Lang.Object
	{
		public const string InstanceIdEvent = "com.google.firebase.INSTANCE_ID_EVENT";
		public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

		public string Token { get; private set; }

		public void DeleteInstanceId() { Token = null; }

		/// <summary>
		/// The entity and scope are ignored here: any call gives the same token, and a new one is
		/// made only when none is held.
		/// </summary>
		public string GetToken(string authorizedEntity, string scope)
		{
			if (Token == null)
				Refresh();
			return Token;
		}

		public void Refresh()
		{
			Token = "token-" + Guid.NewGuid().ToString("N").Substring(0, 12);
			ActivityThread.StartService<FirebaseInstanceIdService>(InstanceIdEvent, s => s.OnTokenRefresh());
		}
	}

	public class FirebaseInstanceIdService : Service
	{
		public virtual void OnTokenRefresh() { }
	}
}

namespace Firebase.Messaging
{
	public class FirebaseMessagingService : Service
	{
		public const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";
		public virtual void OnMessageReceived(RemoteMessage message) { }
	}

	public class RemoteMessage : Java.Lang.Object, IParcelable
	{
		public RemoteMessage(string from, Notification notification, IDictionary<string, string> data)
		{
			From = from;
			notificationPart = notification;
			foreach (var pair in data)
				Data.map[pair.Key] = pair.Value;
		}

		readonly Notification notificationPart;
		public string From { get; }
		public DataMap Data { get; } = new DataMap();
		public Notification GetNotification() { return notificationPart; }

		public class Notification : Java.Lang.Object
		{
			public Notification(string title, string body) { Title = title; Body = body; }
			public string Title { get; }
			public string Body { get; }
		}

		/// <summary>Like the Java map behind it, an absent key reads null.</summary>
		public class DataMap : IEnumerable<KeyValuePair<string, string>>
		{
			internal readonly Dictionary<string, string> map = new Dictionary<string, string>();
			public string this[string key] => map.TryGetValue(key, out var v) ? v : null;
			public bool ContainsKey(string key) { return map.ContainsKey(key); }
			public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return map.GetEnumerator(); }
			IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
		}
	}
}

namespace Firebase.Analytics
{
	public class FirebaseAnalytics : Java.Lang.Object
	{
		/// <summary>
		/// This returns a new object on every call, whereas the library hands back one shared
		/// instance.
		/// </summary>
		public static FirebaseAnalytics GetInstance(Context context) { return new FirebaseAnalytics(); }
	}
}
