/*
 * Forwards the WebView's file-picker request to a callback supplied by the owner, and logs page
 * permission requests after the default handling.
 */
using System;
using Android.Webkit;
using Xamarin.Forms;

namespace CalsaBex.Droid
{
	public class FileChooserWebChromeClient : WebChromeClient
	{
		private Action<IValueCallback, Java.Lang.String, Java.Lang.String> callback;

		public FileChooserWebChromeClient(Action<IValueCallback, Java.Lang.String, Java.Lang.String> callback)
		{
			this.callback = callback;
		}

		/// <summary>
		/// Exported to Java under this exact name so that the WebView can find and call it.
		/// </summary>
		[Java.Interop.Export]
		public void openFileChooser(IValueCallback uploadMsg, Java.Lang.String acceptType, Java.Lang.String capture)
		{
			callback.Invoke (uploadMsg, acceptType, capture);
		}

		public override void OnPermissionRequest (PermissionRequest request)
		{
			base.OnPermissionRequest (request);
			Console.WriteLine ("WebView: onPermissionRequest " + request);
		}
	}
}
