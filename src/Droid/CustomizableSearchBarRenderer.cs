/*
 * Registers a renderer for CustomizableSearchBar that adds nothing to SearchBarRenderer, so the
 * search bar is drawn like a stock one.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using CalsaBex;
using CalsaBex.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Internals;

[assembly: ExportRenderer (typeof(CustomizableSearchBar), typeof(CustomizableSearchBarRenderer))]

namespace CalsaBex.Droid
{
	public class CustomizableSearchBarRenderer : SearchBarRenderer
	{
		public CustomizableSearchBarRenderer()
		{
		}
	}
}
