/*
 * Defines the list row for a menu item: a FontAwesome icon and a name label side by side on the
 * menu background, filled by binding to the item's "fontAwesomeClass" and "name" properties, so
 * bound items must expose those names.
 */
using Xamarin.Forms;

namespace CalsaBex
{
	public class MenuListCell : ViewCell
	{
		public MenuListCell ()
		{
			FontAwesomeIcon fontAwesomeIcon = new FontAwesomeIcon()
			{
				BackgroundColor = StaticResources.menuBackgroundColor,
				TextColor = StaticResources.appTextColor,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
			};
			fontAwesomeIcon.SetBinding(FontAwesomeIcon.FontAwesomeClassProperty, "fontAwesomeClass");

			Label nameLabel = new Label() 
			{
				BackgroundColor = StaticResources.menuBackgroundColor,
				TextColor = StaticResources.appTextColor,
				HorizontalOptions = LayoutOptions.StartAndExpand, 
				VerticalOptions = LayoutOptions.Center
			};
			nameLabel.SetBinding (Label.TextProperty, "name");

			StackLayout stack = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = StaticResources.menuBackgroundColor,
				Children = { fontAwesomeIcon, nameLabel},
			};

			View = stack;
		}
	}
}
