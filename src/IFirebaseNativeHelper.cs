/*
 * Lets shared code ask the platform for its current Firebase token.
 */
namespace CalsaBex
{
	public interface IFirebaseNativeHelper
	{
		string getFirebaseToken();
	}
}
