/*
 * Shows the shared AdMobView element on Android as a Google Mobile Ads smart banner. When the
 * renderer first gets an element, OnElementChanged builds the native AdView, takes its unit ID
 * from Settings, attaches a listener that logs load failures, requests an ad and then makes the
 * view the renderer's control. In test mode, the request also registers the emulator and this
 * device as test devices; the device is named by the MD5 hex of its Android ID.
 */
using System;
using Android.Gms.Ads;
using Android.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using CalsaBex.Droid;
using System.Security.Cryptography;
using System.Text;
using Android.Provider;

[assembly: ExportRenderer(typeof(CalsaBex.AdMobView), typeof(CalsaBex.Droid.AdMobViewRenderer))]

namespace CalsaBex.Droid
{
	public class AdMobViewRenderer: ViewRenderer<Xamarin.Forms.View, Android.Gms.Ads.AdView>
	{
		private Android.Gms.Ads.AdView nativeView;

		/// <summary>
		/// Hashes the ASCII bytes of the input and writes each hash byte as two uppercase hex
		/// digits, so the result is always 32 characters.
		/// </summary>
		private string getMD5(string input)
		{
			var md5 = MD5.Create();
			byte[] hash = md5.ComputeHash(Encoding.ASCII.GetBytes(input));
			StringBuilder sb = new StringBuilder();

			for (var i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString("X2"));
			}

			return sb.ToString();
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
		{
			base.OnElementChanged(e);
			// Control stays null until SetNativeControl runs, so later element changes do not
			// build or load a second ad view.
			if (this.Control == null)
			{
				nativeView = new Android.Gms.Ads.AdView(Xamarin.Forms.Forms.Context);
				nativeView.AdSize = Android.Gms.Ads.AdSize.SmartBanner;
				nativeView.AdUnitId = Settings.AdMobAndroidBannerUnitID;
				nativeView.AdListener = new AdEventListener();
				var requestBuilder = new AdRequest.Builder();

				if (Settings.AdMobTestMode)
				{
					string androidId = Android.Provider.Settings.Secure.GetString(Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
					string testDeviceId = getMD5(androidId).ToUpper();
					requestBuilder.AddTestDevice(AdRequest.DeviceIdEmulator);
					requestBuilder.AddTestDevice(testDeviceId);
				}

				nativeView.LoadAd(requestBuilder.Build());

				SetNativeControl(nativeView);
			}
		}

	}

	public class AdEventListener: AdListener
	{
		public override void OnAdFailedToLoad(int errorCode)
		{
			base.OnAdFailedToLoad(errorCode);
			System.Console.WriteLine("Failed to load ad, error " + errorCode);
		}
	}
}
