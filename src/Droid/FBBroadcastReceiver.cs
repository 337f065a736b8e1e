/*
 * Handles in-app broadcasts that carry Firebase messages and token refreshes. Each received
 * message is shown as a system notification and, if a client is attached, forwarded to it.
 * Refreshed tokens go only to the attached client. setFirebaseClient attaches the client and hands
 * it this receiver's native helper; until then, broadcasts are still handled but nothing is
 * forwarded. Tapping a notification reopens MainActivity with the serialized message in its
 * extras.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Messaging;


namespace CalsaBex.Droid
{
	public class FBBroadcastReceiver : BroadcastReceiver
	{
		/// <summary>
		/// Action and extra keys shared with FBMessagingService, which sends the message broadcast.
		/// </summary>
		public static readonly string MESSAGE_RECEIVED_ACTION = "FirebaseMsgReceived";
		public static readonly string EXTRA_MESSAGE = "FirebaseMsg";

		public static readonly string TOKEN_REFRESHED_ACTION = "FirebaseTokenRefreshed";
		public static readonly string EXTRA_TOKEN = "FirebaseToken";

		/// <summary>
		/// Extras placed on the MainActivity intent built for each notification.
		/// </summary>
		public static readonly string EXTRA_IS_NOTIFICATION = "isNotificationClick";
		public static readonly string EXTRA_NOTIFICATION_MSG = "notificationMessage";

		private IFirebaseClient client;
		private IFirebaseNativeHelper nativeHelper;

		public FBBroadcastReceiver() {
			this.client = null;
			this.nativeHelper = new FirebaseNativeHelper ();
		}

		public void setFirebaseClient(IFirebaseClient client) {
			this.client = client;
			client.setNativeHelper (nativeHelper);
		}

		public override void OnReceive (Context context, Intent intent)
		{
			String action = intent.Action;

			PowerManager pm = PowerManager.FromContext(context);
			// A partial wake lock keeps the CPU running while the message is turned into a
			// notification and handed to the client, and it is released at the end.
			PowerManager.WakeLock wl = pm.NewWakeLock( WakeLockFlags.Partial, "GCM Broadcast Reciever Tag");
			wl.Acquire();

			if (action == MESSAGE_RECEIVED_ACTION) {
				RemoteMessage message = (RemoteMessage)intent.GetParcelableExtra (EXTRA_MESSAGE);
				FirebaseMessage firebaseMessage = new FirebaseMessage(message);
				Console.WriteLine ("FBBroadcastReceiver: Firebase message received: " + firebaseMessage);
				showNotification (context, firebaseMessage);
				if (client != null) {
					client.OnFirebaseCloudMessageReceived (firebaseMessage);
				}
			}

			if ((action == TOKEN_REFRESHED_ACTION) && (client!=null)) {
				client.OnFirebaseTokenRefreshed (intent.GetStringExtra (EXTRA_TOKEN));
			}


			wl.Release();
		}

		private void showNotification(Context context, FirebaseMessage message) {
			Bundle bundle = new Bundle ();
			bundle.PutBoolean (EXTRA_IS_NOTIFICATION, true);
			bundle.PutString (EXTRA_NOTIFICATION_MSG, message.serialize());

			Intent resultIntent = new Intent (context, typeof(MainActivity));
			resultIntent.PutExtras (bundle);
			// SingleTop reuses MainActivity when it is already at the top instead of starting a
			// new instance.
			resultIntent.SetFlags (ActivityFlags.SingleTop);

			// Each notification has its own request code, so it keeps its own message.
			PendingIntent resultPendingIntent = PendingIntent.GetActivity (context, 
				generateUniqueID(), resultIntent, PendingIntentFlags.UpdateCurrent);

			Notification notification = new Notification.Builder(context)
				.SetContentIntent(resultPendingIntent)
				.SetDefaults(NotificationDefaults.Sound | NotificationDefaults.Vibrate)
				.SetContentTitle(message.Title)
				.SetContentText(message.Body)
				.SetSmallIcon(Resource.Drawable.ic_menu_notifications)
				.SetAutoCancel(true)
				.Build();

			NotificationManager notificationManager = (NotificationManager)context.GetSystemService (Context.NotificationService);
			notificationManager.Notify (generateUniqueID(), notification);
		}

		/// <summary>
		/// The unchecked cast keeps only the low 32 bits of the tick count. Each call reads the
		/// clock again, so the request code and the notification id are computed separately.
		/// </summary>
		private int generateUniqueID() {
			return (int) DateTime.Now.Ticks;
		}
	}
}
