/*
 * Gives shared code the Android Firebase Instance ID token through IFirebaseNativeHelper.
 */
namespace CalsaBex.Droid
{
	public class FirebaseNativeHelper : IFirebaseNativeHelper
	{

		#region IFirebaseNativeHelper implementation

		public string getFirebaseToken()
		{
			return Firebase.Iid.FirebaseInstanceId.Instance.Token;
		}

		#endregion

	}
}
