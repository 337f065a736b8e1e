/*
 * Receives Firebase messages through the MESSAGING_EVENT intent filter. Each message is
 * rebroadcast as a parcelable extra under FBBroadcastReceiver's action and key, so that receiver
 * can show it and pass it on.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Firebase.Messaging;

namespace CalsaBex.Droid
{
	[Service]
	[IntentFilter (new[]{"com.google.firebase.MESSAGING_EVENT"})]
	public class FBMessagingService : FirebaseMessagingService
	{
		public FBMessagingService() {
		}

		public override void OnCreate ()
		{
			base.OnCreate ();
		}

		public override void OnDestroy ()
		{
			base.OnDestroy ();
		}

		public override void OnMessageReceived (RemoteMessage message)
		{
			base.OnMessageReceived (message);
			// The intent names no component, so any receiver registered for
			// MESSAGE_RECEIVED_ACTION gets it.
			Intent intent = new Intent ();
			intent.SetAction (FBBroadcastReceiver.MESSAGE_RECEIVED_ACTION);
			intent.PutExtra (FBBroadcastReceiver.EXTRA_MESSAGE, message);
			SendBroadcast (intent);
		}
	}
}
