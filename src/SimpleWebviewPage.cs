/*
 * Shows one URL in a full-size BetterWebView on the app background, setting it both as SourceUrl
 * and as Source.
 */
using Xamarin.Forms;

namespace CalsaBex
{
	public class SimpleWebviewPage : ContentPage
	{
		public SimpleWebviewPage (string url)
		{
			BackgroundColor = StaticResources.appBackgroundColor;

			BetterWebView webview = new BetterWebView()
			{
				HorizontalOptions = LayoutOptions.Fill, 
				VerticalOptions = LayoutOptions.FillAndExpand,
				SourceUrl = url,
				Source = url
			};

			var stack = new StackLayout()
			{
				Children = { webview }
			};

			Content = stack;
		}
	}
}
