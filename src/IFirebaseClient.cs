/*
 * Contract for receiving Firebase token refreshes and cloud message arrivals and clicks, given a
 * native helper.
 */
namespace CalsaBex
{
	public interface IFirebaseClient
	{
		void setNativeHelper(IFirebaseNativeHelper nativeHelper);
		void OnFirebaseTokenRefreshed(string token);
		void OnFirebaseCloudMessageReceived(FirebaseMessage message);
		void OnFirebaseCloudMessageClicked(FirebaseMessage message);
	}
}
