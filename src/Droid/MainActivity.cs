/*
 * Hosts the Xamarin.Forms app on Android and connects it to platform services. OnCreate sets
 * certificate validation, checks Google Play services and starts the Facebook, Firebase, analytics
 * and ads SDKs; it also builds the Google sign-in client and the file-chooser web client, then
 * loads App and inspects the launch intent. OnActivityResult routes each result by request code to
 * the pending web upload callback, to Google sign-in or to Google error resolution, and forwards
 * results that reach its end to Facebook. OnStart and OnStop pair the Google connection with
 * registration of the Firebase broadcast receiver. Notification taps and deep links, from the
 * launch intent or OnNewIntent, become FirebaseMessage objects handed to the client set through
 * setFirebaseClient.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Gms.Common;
using Android.Gms.Common.Apis;

using Xamarin.Forms.Platform.Android;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Auth.Api;
using Xamarin.Facebook;
using Xamarin.Facebook.AppEvents;
using Android.Util;
using Android.Gms.Ads;
using Android.Net;
using Android.Support.V4.Content;
using Android.Graphics;

using Firebase.Iid;
using Firebase.Analytics;

using Map = System.Collections.Generic.Dictionary<string, string>;

namespace CalsaBex.Droid
{
	[Activity(Name = "com.privitro.app.MainActivity",
		Label = "PriviTro", 
		Icon = "@drawable/LauncherIcon", 
		Theme = "@style/PriviTroTheme", 
		MainLauncher = true, 
		ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation,
		WindowSoftInputMode = SoftInput.AdjustPan)]
	public class MainActivity : FormsApplicationActivity
	{
		/// <summary>
		/// Holds the single pending web file-upload callback between the chooser launch in the
		/// chrome client and OnActivityResult; a second chooser opened before a result replaces it.
		/// </summary>
		private IValueCallback mUploadMessage;
		public FileChooserWebChromeClient chrome;

		/// <summary>
		/// Request codes passed to StartActivityForResult or to resolution calls; OnActivityResult
		/// uses them to tell results apart, so they must stay distinct.
		/// </summary>
		public static readonly int FILECHOOSER_RESULTCODE = 1;
		public static readonly int SIGNIN_RESULTCODE = 2;
		public static readonly int RESOLVE_ERROR_RESULTCODE = 3;

		internal static readonly string CHANNEL_ID = "notification_channel";

		public GoogleApiClient googleApi { get; private set; }
		public ICallbackManager facebookCallbackManager { get; private set; }

		public Action<ConnectionResult> onGoogleConnectionFailedAction;
		public Action<GoogleSignInResult> onGoogleSignInResultAction;

		/// <summary>
		/// Set while a Google connection error is being resolved or its dialog is shown, so further
		/// failures are ignored until OnActivityResult or the dialog's dismissal clears it.
		/// </summary>
		private bool googleResolvingError;

		private IFirebaseClient firebaseClient;
		private FBBroadcastReceiver firebaseMessageReceiver;

		private ConnectivityManager connectivityManager;

		/// <summary>
		/// Set in the constructor, so it refers to the most recently constructed activity.
		/// </summary>
		public static MainActivity Instance { get; private set; }

		private long doublePressInterval_ms = 300; // 300ms
		/// <summary>
		/// Starts at construction time, so a back press within 300 ms of creation also counts as a
		/// double press.
		/// </summary>
		private DateTime lastPressTime = DateTime.Now;

		public MainActivity()
		{
			Instance = this;

			googleResolvingError = false;
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent intent)
		{
			if (requestCode == FILECHOOSER_RESULTCODE) 
			{
				// With no pending callback this returns before the Facebook forwarding at the end
				// of the method.
				if (null == mUploadMessage)
					return;
				// Passes null when the user cancels or no intent came back, then clears the
				// callback so it is answered only once.
				var result = intent == null || resultCode != Result.Ok ? null : intent.Data;
				mUploadMessage.OnReceiveValue(result);
				mUploadMessage = null;

			}
			if (requestCode == SIGNIN_RESULTCODE) 
			{
				GoogleSignInResult result = Auth.GoogleSignInApi.GetSignInResultFromIntent(intent);
				OnGoogleSignInResult(result);
			}
			if(requestCode == RESOLVE_ERROR_RESULTCODE)
			{
				// Cleared whatever the outcome so that a later failure can start a new resolution;
				// a reconnect is attempted only on success and when the client is neither
				// connecting nor connected.
				googleResolvingError = false;
				if(resultCode == Result.Ok)
				{
					if(!googleApi.IsConnecting && !googleApi.IsConnected)
					{
						googleApi.Connect();
					}
				}
			}
			
			// Facebook's callback manager receives every result that reaches here, including the
			// ones handled above.
			facebookCallbackManager.OnActivityResult(requestCode, (int) resultCode, intent);
		}

		public override void OnBackPressed()
		{
			var now = DateTime.Now;
			var lastPress = now - lastPressTime;

			// Example: presses at 0 ms and 250 ms give 250 <= 300, so the second press finishes
			// the activity; presses 500 ms apart both take the default back action. lastPressTime
			// is updated on every press either way.
			if (lastPress.TotalMilliseconds <= doublePressInterval_ms)
			{
				Finish(); // exit the app
			}
			else
			{
				base.OnBackPressed();
			}

			lastPressTime = now;
		}

		public bool AcceptValidCertificates(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certification, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
			// Accepts a server certificate only when the platform's validation reported no policy
			// errors.
			return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
		}

		protected override void OnCreate(Bundle bundle)
		{
			// Installed first in OnCreate so HTTP calls made through ServicePointManager during
			// startup use this check.
			System.Net.ServicePointManager.ServerCertificateValidationCallback =
				new System.Net.Security.RemoteCertificateValidationCallback(AcceptValidCertificates);

			base.OnCreate(bundle);

			GoogleApiAvailability googleApiAvailability = GoogleApiAvailability.Instance;
			// When Play services are missing or outdated, the platform is asked to prompt the
			// user; startup continues without waiting.
			if (googleApiAvailability.IsGooglePlayServicesAvailable(this) != ConnectionResult.Success)
			{
				Console.WriteLine("Updating play services");
				googleApiAvailability.MakeGooglePlayServicesAvailable(this);
			}
			else
			{
				Console.WriteLine("Play services are available");
			}

			// The SDK is initialised before the callback manager is created, and OnActivityResult
			// relies on that manager.
			FacebookSdk.SdkInitialize(this.ApplicationContext);
			AppEventsLogger.ActivateApp(this);
			facebookCallbackManager = CallbackManagerFactory.Create();

			GoogleSignInOptions gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn).RequestId().RequestEmail().Build();
			// Only built here; OnStart connects and OnStop disconnects it, and connection failures
			// arrive in OnGoogleConnectionFailed.
			googleApi = new GoogleApiClient.Builder(this).AddApi(Auth.GOOGLE_SIGN_IN_API, gso).AddConnectionCallbacks(GoogleConnectionCallback).AddOnConnectionFailedListener(OnGoogleConnectionFailed).Build();

			// Created here because OnStart registers it and setFirebaseClient passes the client on
			// to it.
			firebaseMessageReceiver = new FBBroadcastReceiver();

			// Runs off the UI thread: the current instance ID is deleted and a new token is
			// requested for the sender ID stored in resources.
			Task.Factory.StartNew(() =>
			{
				var instance = FirebaseInstanceId.Instance;
				instance.DeleteInstanceId();
				string token = instance.Token;
				instance.GetToken(GetString(Resource.String.gcm_defaultSenderId), "FCM");
			});

			FirebaseAnalytics.GetInstance(this);

			MobileAds.Initialize(ApplicationContext, Settings.AdMobAndroidApplicationID);

			// When a web page asks for a file, the callback is saved and a system chooser for any
			// openable content is started; the result returns through OnActivityResult with
			// FILECHOOSER_RESULTCODE.
			chrome = new FileChooserWebChromeClient((uploadMsg, acceptType, capture) =>
			{
				mUploadMessage = uploadMsg;
				Intent i = new Intent(Intent.ActionGetContent);
				i.AddCategory(Intent.CategoryOpenable);
				i.SetType("*/*");
				StartActivityForResult(Intent.CreateChooser(i, "File Chooser"), FILECHOOSER_RESULTCODE);
			});
				
			// Setting the icon can throw; the exception is only logged so the action bar can still
			// be hidden.
			try
			{
				ActionBar.SetIcon(global::Android.Resource.Color.Transparent);
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
			}
			ActionBar.Hide();

			// Forms must be initialised before LoadApplication creates App.
			Xamarin.Forms.Forms.Init(this, bundle);

			LoadApplication(new App());

			// Handles the case where a notification tap or link launched the activity.
			checkNotification(Intent);
		}

		/// <summary>
		/// Called when the running activity receives another intent, such as a later notification
		/// tap.
		/// </summary>
		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			
			checkNotification(intent);
		}

		private void checkNotification(Intent intent)
		{
			// One intent may trigger more than one callback, since the three checks below are
			// separate; when no client is set, the messages are dropped.
			if (intent.Extras != null && intent.Extras.GetBoolean(FBBroadcastReceiver.EXTRA_IS_NOTIFICATION, false))
			{
				// Notification built by FBBroadcastReceiver: its text is carried in the extras
				// under EXTRA_NOTIFICATION_MSG, defaulting to empty.
				FirebaseMessage firebaseMsg = new FirebaseMessage(intent.Extras.GetString(FBBroadcastReceiver.EXTRA_NOTIFICATION_MSG, ""));

				if(firebaseClient != null)
				{
					firebaseClient.OnFirebaseCloudMessageClicked(firebaseMsg);
				}
			}
			// Intents carrying a "google.message_id" extra are treated as taps on an FCM
			// notification; their "url" and "siteurl" extras, empty when absent, are copied into
			// the message data.
			if (intent.Extras != null && intent.Extras.GetString("google.message_id", null) != null) // notification
			{
				Map firebaseBundle = new Map();

				string from = intent.Extras.GetString("from", "");
				string url = intent.Extras.GetString("url", "");
				string siteurl = intent.Extras.GetString("siteurl", "");

				firebaseBundle.Add("url", url);
				firebaseBundle.Add("siteurl", siteurl);

				FirebaseMessage firebaseMsg = new FirebaseMessage(from, "Notification", "", firebaseBundle);

				if(firebaseClient != null)
				{
					firebaseClient.OnFirebaseCloudMessageClicked(firebaseMsg);
				}
			}

			Android.Net.Uri uri = intent.Data;
			if (uri != null)
			{
				string from = "Deep Link";
				string url = uri.ToString();
				string siteurl = uri.Host;

				Map firebaseBundle = new Map();

				firebaseBundle.Add("url", url);
				firebaseBundle.Add("siteurl", siteurl);

				FirebaseMessage firebaseMsg = new FirebaseMessage(from, "Notification", "", firebaseBundle);

				if (firebaseClient != null)
				{
					firebaseClient.OnFirebaseCloudMessageClicked(firebaseMsg);
				}
			}
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Connect here pairs with Disconnect in OnStop; the receiver is registered only while
			// the activity is started, so broadcasts sent while it is stopped are not received.
			googleApi.Connect();

			// Register for all the FCM notification info.
			IntentFilter intentFilter = new IntentFilter();
			intentFilter.AddAction(FBBroadcastReceiver.MESSAGE_RECEIVED_ACTION);
			intentFilter.AddAction(FBBroadcastReceiver.TOKEN_REFRESHED_ACTION);
			RegisterReceiver(firebaseMessageReceiver, intentFilter);
		}

		protected override void OnStop()
		{
			base.OnStop();

			googleApi.Disconnect();

			// Must mirror RegisterReceiver in OnStart; unregistering a receiver that is not
			// registered throws.
			UnregisterReceiver(firebaseMessageReceiver);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		/*
			GOOGLE API
		*/

		#region Google API Callbacks

		private void GoogleConnectionCallback(Bundle bundle)
		{
		}

		private void OnGoogleConnectionFailed(ConnectionResult result)
		{
			Console.WriteLine("OnGoogleConnectionFailed result:"+result);
			// Only one resolution runs at a time: while the flag is set, further failures are only
			// logged.
			if (googleResolvingError)
			{
				return;
			}
			// With a resolution, a system activity is started and its result comes back as
			// RESOLVE_ERROR_RESULTCODE; otherwise an error dialog is shown and the flag is cleared
			// when it is dismissed.
			if (result.HasResolution)
			{
				googleResolvingError = true;
				result.StartResolutionForResult(this, RESOLVE_ERROR_RESULTCODE);
			}
			else
			{
				googleResolvingError = true;
				ShowGoogleErrorDialog(result.ErrorCode);
			}
		}

		private void OnGoogleSignInResult(GoogleSignInResult result)
		{
			// Delivered only if a handler is set; otherwise the sign-in result is discarded.
			if(onGoogleSignInResultAction != null)
			{
				onGoogleSignInResultAction(result);
			}
		}

		#endregion

		#region Error Dialog
		void ShowGoogleErrorDialog(int errorCode)
		{
			var errorFragment = new GoogleErrorDialogFragment();
			var args = new Bundle();
			// The "dialog_error" key must match the one GoogleErrorDialogFragment reads.
			args.PutInt("dialog_error", errorCode);
			errorFragment.Arguments = args;
			errorFragment.Show(FragmentManager, "errordialog");
		}

		public void onGoogleErrorDialogDismissed()
		{
			googleResolvingError = false;
		}
		#endregion

		/*
			FIREBASE SERVER
		*/

		public void setFirebaseClient(IFirebaseClient client)
		{
			this.firebaseClient = client;
			// The same client is given to the broadcast receiver so received messages and taps
			// reach one handler.
			firebaseMessageReceiver.setFirebaseClient(client);
		}


		public bool isOnline()
		{
			// The manager is looked up once and cached for later calls.
			if (connectivityManager == null)
			{
				connectivityManager = (ConnectivityManager)GetSystemService(ConnectivityManager.ConnectivityService);
			}

			if (connectivityManager == null)
			{
				System.Console.WriteLine("No connectivitymanager!");
				return false;
			}
			// No active network yields false; otherwise the result is that network's connected
			// state.
			if (connectivityManager.ActiveNetworkInfo == null)
			{
				System.Console.WriteLine("No activenetworkinfo!");
				return false;
			}
			return connectivityManager.ActiveNetworkInfo.IsConnected;
		}

	
	}

	/// <summary>
	/// Shows the Play services error dialog for the code passed in "dialog_error" and, on
	/// dismissal, lets MainActivity accept new connection failures again; it must be hosted by
	/// MainActivity because OnDismiss casts its activity to it.
	/// </summary>
	public class GoogleErrorDialogFragment : DialogFragment
	{
		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			// The dialog's own resolution also reports back under RESOLVE_ERROR_RESULTCODE.
			var errorCode = Arguments.GetInt("dialog_error");
			return GoogleApiAvailability.Instance.GetErrorDialog(
				Activity, errorCode, MainActivity.RESOLVE_ERROR_RESULTCODE);
		}

		public override void OnDismiss(Android.Content.IDialogInterface dialog)
		{
			base.OnDismiss(dialog);
			((MainActivity)Activity).onGoogleErrorDialogDismissed();
		}
	}


}
