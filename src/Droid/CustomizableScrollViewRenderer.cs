/*
 * Copies the horizontal and vertical scrollbar flags of a CustomizableScrollView onto the Android
 * scroll view and its first child. The flags are applied when an element is attached. They are
 * applied again whenever that element raises PropertyChanged, through a handler that moves from
 * the old element to the new one.
 */
using System.ComponentModel;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CalsaBex.CustomizableScrollView), typeof(CalsaBex.Droid.CustomizableScrollViewRenderer))]


namespace CalsaBex.Droid
{
	public class CustomizableScrollViewRenderer : ScrollViewRenderer
	{
		protected override void OnElementChanged(VisualElementChangedEventArgs e)
		{
			base.OnElementChanged(e);

			if (this.Element != null)
			{
				var scrollView = (CustomizableScrollView)this.Element;
				this.HorizontalScrollBarEnabled = scrollView.HorizontalScrollbarEnabled;
				this.VerticalScrollBarEnabled = scrollView.VerticalScrollbarEnabled;

				// With no child yet, only the renderer's own flags are set; the child picks up the
				// flags on a later property change.
				if (this.ChildCount > 0)
				{
					this.GetChildAt(0).HorizontalScrollBarEnabled = scrollView.HorizontalScrollbarEnabled;
					this.GetChildAt(0).VerticalScrollBarEnabled = scrollView.VerticalScrollbarEnabled;
				}
			}

			// Unsubscribing stops a detached element from changing this renderer's scrollbars.
			if (e.OldElement != null)
				e.OldElement.PropertyChanged -= OnElementPropertyChanged;
			// NewElement is null when the renderer is detached.
			if (e.NewElement != null)
				e.NewElement.PropertyChanged += OnElementPropertyChanged;
		}

		protected void OnElementPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Any property change, not just a scrollbar one, reapplies both flags.
			if (this.Element != null)
			{
				var scrollView = (CustomizableScrollView)this.Element;
				this.HorizontalScrollBarEnabled = scrollView.HorizontalScrollbarEnabled;
				this.VerticalScrollBarEnabled = scrollView.VerticalScrollbarEnabled;

				if (this.ChildCount > 0)
				{
					this.GetChildAt(0).HorizontalScrollBarEnabled = scrollView.HorizontalScrollbarEnabled;
					this.GetChildAt(0).VerticalScrollBarEnabled = scrollView.VerticalScrollbarEnabled;
				}
			}
		}
	}
}
