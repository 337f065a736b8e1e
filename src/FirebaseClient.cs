/*
 * Bridges platform Firebase callbacks to shared code: the native side calls the On... methods,
 * which raise the matching events on the main thread, and the token is read through a helper set
 * with setNativeHelper.
 */
using System;
using Xamarin.Forms;

namespace CalsaBex
{
	public class FirebaseClient : IFirebaseClient
	{
		public event Action<String> FirebaseTokenRefreshed;
		public event Action<FirebaseMessage> FirebaseMessageReceived;
		public event Action<FirebaseMessage> FirebaseMessageClicked;

		private IFirebaseNativeHelper nativeHelper;

		public FirebaseClient()
		{
		}

		public void setNativeHelper(IFirebaseNativeHelper nativeHelper)
		{
			this.nativeHelper = nativeHelper;
		}

		/// <summary>
		/// Returns an empty string, not null, while no helper is set.
		/// </summary>
		public String getFirebaseToken()
		{
			if (nativeHelper != null) {
				return nativeHelper.getFirebaseToken();
			}
			Console.WriteLine ("Firebase native helper is null!");
			return "";
		}

		public void OnFirebaseTokenRefreshed(String token)
		{
			Console.WriteLine ("FirebaseClient: Token refreshed");
			// The subscriber check runs when the posted action executes on the main thread, so a
			// handler added before then still receives this token.
			Device.BeginInvokeOnMainThread(() =>
			{
				if (FirebaseTokenRefreshed != null) {
					FirebaseTokenRefreshed(token);
				}
			});
		}

		public void OnFirebaseCloudMessageReceived(FirebaseMessage message)
		{
			Console.WriteLine ("FirebaseClient: message received : " + message);
			Device.BeginInvokeOnMainThread(() =>
			{
				if (FirebaseMessageReceived != null) {
					FirebaseMessageReceived(message);
				}
			});
		}

		public void OnFirebaseCloudMessageClicked(FirebaseMessage message)
		{
			Console.WriteLine ("FirebaseClient: message clicked: " + message);			
			Device.BeginInvokeOnMainThread(() =>
			{
				if (FirebaseMessageClicked != null) {
					FirebaseMessageClicked(message);
				}
			});
		}

	}

}
