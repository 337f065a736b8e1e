/*
 * A platform effect whose attach and detach do nothing, so the element's native view stays
 * unchanged.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Xamarin.Forms.Platform.Android;
using Android.Util;

namespace CalsaBex.Droid
{
	public class MenuShadowEffectRenderer : PlatformEffect
	{
		
		protected override void OnAttached ()
		{ }

		protected override void OnDetached ()
		{ }

	}
}
