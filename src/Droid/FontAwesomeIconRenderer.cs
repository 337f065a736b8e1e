/*
 * Renders FontAwesomeIcon labels with the bundled icon font instead of the default typeface.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using CalsaBex.Droid;
using CalsaBex;

[assembly: ExportRenderer (typeof(FontAwesomeIcon), typeof(FontAwesomeIconRenderer))]

namespace CalsaBex.Droid
{
    public class FontAwesomeIconRenderer : LabelRenderer
    { 
        protected override void OnElementChanged (Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Label> e)
        {
            // The old control is kept so the font is loaded only when the base call creates a new
            // native TextView, not on every element change.
            var tvRef = this.Control;
            base.OnElementChanged(e);

            if (Control != null && Control!=tvRef) {
                this.Control.Typeface = Android.Graphics.Typeface.CreateFromAsset(Context.ApplicationContext.Assets, "fontawesome-webfont.ttf");
            }
        }
    }
}
