/*
 * Renders ResizableButton with no native padding and maps its TextHorizontalAlignment onto the
 * Android button's gravity. The vertical part of the existing gravity is kept for left and right
 * alignment.
 */
using CalsaBex;
using CalsaBex.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ResizableButton), typeof(ResizableButtonRenderer))]

namespace CalsaBex.Droid
{
	public class ResizableButtonRenderer : ButtonRenderer
	{
		protected override void OnElementChanged (ElementChangedEventArgs<Button> e)
		{
			base.OnElementChanged (e);
			if (Control != null) {
				Android.Widget.Button droidCtrl = this.Control;
				droidCtrl.SetPadding (0, 0, 0, 0);

				if (this.Element != null) {
					switch (((ResizableButton)this.Element).TextHorizontalAlignment) {
						case ButtonTextAlignment.ALIGN_DEFAULT:
							break;
						case ButtonTextAlignment.ALIGN_LEFT:
							// The mask keeps only the vertical bits: Top|Right (0x30|0x05) masks
							// to 0x30, and adding Left (0x03) gives Top|Left.
							droidCtrl.Gravity = (droidCtrl.Gravity & Android.Views.GravityFlags.VerticalGravityMask) | Android.Views.GravityFlags.Left;
							break;
						case ButtonTextAlignment.ALIGN_CENTER:
							// Center includes vertical centring, so this case replaces the
							// vertical gravity that was kept.
							droidCtrl.Gravity = (droidCtrl.Gravity & Android.Views.GravityFlags.VerticalGravityMask) | Android.Views.GravityFlags.Center;
							break;
						case ButtonTextAlignment.ALIGN_RIGHT:
							droidCtrl.Gravity = (droidCtrl.Gravity & Android.Views.GravityFlags.VerticalGravityMask) | Android.Views.GravityFlags.Right;
							break;
					}
				}
			}
		}
	}
}
