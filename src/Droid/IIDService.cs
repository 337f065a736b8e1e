/*
 * On a Firebase instance ID token refresh, reads the new token and broadcasts it with
 * FBBroadcastReceiver's action and extra key, for any receiver registered for that action.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace CalsaBex.Droid
{
	[Service]
	[IntentFilter (new[]{"com.google.firebase.INSTANCE_ID_EVENT"})]
	public class IIDService : Firebase.Iid.FirebaseInstanceIdService
	{
		public override void OnTokenRefresh ()
		{
			base.OnTokenRefresh ();
			string token = Firebase.Iid.FirebaseInstanceId.Instance.Token;
			Intent intent = new Intent ();
			intent.SetAction (FBBroadcastReceiver.TOKEN_REFRESHED_ACTION);
			intent.PutExtra (FBBroadcastReceiver.EXTRA_TOKEN, token);
			SendBroadcast (intent);
		}
	}
}
