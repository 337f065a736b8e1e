/*
 * Draws a white glow past the left and right edges of a StackLayout by painting shadow-casting
 * rectangles just outside it.
 */
using Android.Content;
using Android.Graphics;
using CalsaBex;
using CalsaBex.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Rect = Android.Graphics.Rect;

[assembly: ExportRenderer(typeof(ShadowedStackLayout), typeof(ShadowedStackLayoutRenderer))]

namespace CalsaBex.Droid
{
	public class ShadowedStackLayoutRenderer : VisualElementRenderer<StackLayout>
	{
		Paint lPaint;
		Paint rPaint;
		Rect lRect;
		Rect rRect;
		public ShadowedStackLayoutRenderer() : base()
		{
			lPaint = new Paint();
			lPaint.Color = Xamarin.Forms.Color.White.ToAndroid ();
			lPaint.SetShadowLayer(50, 25, 0, Xamarin.Forms.Color.White.ToAndroid());
			// A software layer lets the shadow layer be drawn for plain rectangles.
			SetLayerType(Android.Views.LayerType.Software, lPaint);
			rPaint = new Paint();
			rPaint.Color = Xamarin.Forms.Color.White.ToAndroid ();
			rPaint.SetShadowLayer(50, -25, 0, Xamarin.Forms.Color.White.ToAndroid());
			SetLayerType(Android.Views.LayerType.Software, rPaint);
			lRect = new Rect(0, 0, 0, 0);
			rRect = new Rect(0, 0, 0, 0);
		}
		protected override void OnElementChanged(ElementChangedEventArgs<StackLayout> e)
		{
			base.OnElementChanged(e);
			// Layouts skip OnDraw by default. This turns drawing on and requests a redraw.
			SetWillNotDraw(false);
			Invalidate();
		}
		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);
			// For a 300x600 canvas, the left rect spans x -50..0 and the right rect spans x
			// 300..350, both over y -50..650. Their shadows are offset 25 pixels toward the view.
			lRect.Set(-50, -50, 0, canvas.Height + 50);
			rRect.Set(canvas.Width, -50, canvas.Width + 50, canvas.Height + 50);
			// Drawing the same pair four times stacks the shadows, which makes the glow stronger.
			for(int cnt=0;cnt<4;cnt++) {
			canvas.DrawRect(lRect, lPaint);
			canvas.DrawRect(rRect, rPaint);
			}
		}
	}
}
