/*
 * A ScrollView that sizes two optional spacer elements so the first and last children of
 * ContentContainer can be centred in the view. After each base layout pass, it makes each spacer
 * half the view's width minus half the neighbouring child's width, and as tall as the view. The
 * scrollbar flags are stored here but not read.
 */
using Xamarin.Forms;
using System.Linq;

namespace CalsaBex
{
	public class CustomizableScrollView : ScrollView
	{
		public bool HorizontalScrollbarEnabled { get; set; }
		public bool VerticalScrollbarEnabled { get; set; }
		public VisualElement LeftPaddingBox;
		public StackLayout ContentContainer;
		public VisualElement RightPaddingBox;

		public CustomizableScrollView()
		{
		}

		void updatePaddingSizes()
		{
			// With Width 400 and a first child 100 wide, the left width is 200 - 50 = 150. With no
			// children, both widths stay at 200.
			var contentPadding = (Width / 2);
			var height = Height;
			var leftWidth = contentPadding;
			var rightWidth = contentPadding;

			if (ContentContainer != null)
			{
				var firstChild = ContentContainer.Children.FirstOrDefault();
				if (firstChild != null)
					leftWidth -= (firstChild.Width / 2);

				var lastChild = ContentContainer.Children.LastOrDefault();
				if (lastChild != null)
					rightWidth -= (lastChild.Width / 2);
			}

			if (LeftPaddingBox != null)
			{
				LeftPaddingBox.WidthRequest = leftWidth;
				LeftPaddingBox.MinimumWidthRequest = leftWidth;

				LeftPaddingBox.HeightRequest = height;
				LeftPaddingBox.MinimumHeightRequest = height;
			}

			if (RightPaddingBox != null)
			{
				RightPaddingBox.WidthRequest = rightWidth;
				RightPaddingBox.MinimumWidthRequest = rightWidth;

				RightPaddingBox.HeightRequest = height;
				RightPaddingBox.MinimumHeightRequest = height;
			}
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			base.LayoutChildren(x, y, width, height);
			// Runs after the base pass so that Width, Height and the child widths reflect the
			// current layout.
			updatePaddingSizes();
		}
	}
}
