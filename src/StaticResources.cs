/*
 * Holds the app's colour palette as static readonly Xamarin.Forms colours that pages read
 * directly, such as the login navigation page built in App. The colours are grouped by area: the
 * base app colours, the Google, Facebook and mail login buttons (background, text, disabled and
 * in-progress shades), the menu, and the home view. Colour.FromHex parses each hex string once,
 * when the class is first used.
 */
using Xamarin.Forms;

namespace CalsaBex
{
	public class StaticResources
	{
		/// <summary>
		/// Every member is static, so the colours can be used without creating an instance.
		/// </summary>
		public StaticResources ()
		{
		}

		public static readonly Color appBackgroundColor = Color.FromHex ("#354f87");
		/// <summary>
		/// appTextColor is declared before the button text fields that copy it, so it is
		/// initialised first.
		/// </summary>
		public static readonly Color appTextColor = Color.White;
		public static readonly Color appTextDisabledColor = Color.Gray;

		public static readonly Color googleLoginButtonBackground = Color.FromHex ("#d1422b");
		/// <summary>
		/// This copies appTextColor, so changing appTextColor also changes both login button text
		/// colours.
		/// </summary>
		public static readonly Color googleLoginButtonText = appTextColor;
		public static readonly Color googleLoginButtonDisabledText = Color.FromHex ("#f1624b");
		public static readonly Color googleLoginButtonInProgressText = Color.FromHex ("#e1523b");

		public static readonly Color facebookLoginButtonBackground = Color.FromHex ("#3963c7");
		public static readonly Color facebookLoginButtonText = appTextColor;
		public static readonly Color facebookLoginButtonDisabledText = Color.FromHex ("#5983e7");
		public static readonly Color facebookLoginButtonInProgressText = Color.FromHex ("#4973d7");

		public static readonly Color mailButtonBackground = Color.FromHex ("#ffd800");
		public static readonly Color mailButtonText = Color.FromHex ("#43598f");
		public static readonly Color mailButtonDisabledText = Color.FromHex ("#dfb800");


		public static readonly Color menuBackgroundColor = Color.FromHex ("#2e3192");
		public static readonly Color menuSeparatorColor = Color.FromHex ("#b9b9b9");

		public static readonly Color homeViewBackgroundColor = Color.FromHex ("#222c47");
		public static readonly Color homeViewSeparatorColor = Color.FromHex ("#b2b2b2");
		public static readonly Color homeViewButtonTextColor = Color.White;
		public static readonly Color homeViewCategoryBarBackgroundColor = Color.FromHex ("#DCE1EF");
		public static readonly Color homeViewCategoryBarTextColor = Color.FromHex ("#222c47");
		public static readonly Color homeViewActiveButtonTextColor = Color.FromHex ("#ed1c24");
		public static readonly Color homeViewSearchBarBackgroundColor = Color.FromHex ("#c3c3c3");
		public static readonly Color homeViewLowerBarBackgroundColor = Color.FromHex ("#990d14");
		public static readonly Color homeViewAdBarBackgroundColor = Color.White;
		public static readonly Color homeViewNotificationCountTextColor = Color.White;
		public static readonly Color homeViewNotificationCountBackgroundColor = Color.Red;


	}
}
