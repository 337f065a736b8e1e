// The phone's screen as text: the page shown and what is visible on it, then alerts, the
// notification shade, system screens waiting for an answer and what was handed to another app.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Device
{
	public static class Screen
	{
		/// <summary>What a tap can reach on the screen last rendered, by its text or image name.</summary>
		public static readonly List<KeyValuePair<string, Action>> Tappable = new List<KeyValuePair<string, Action>>();
		public static readonly List<Entry> Entries = new List<Entry>();
		public static readonly List<SearchBar> SearchBars = new List<SearchBar>();
		public static readonly List<Android.Webkit.WebView> WebViews = new List<Android.Webkit.WebView>();
		public static readonly List<SwipeToRefreshTarget> Pullable = new List<SwipeToRefreshTarget>();

		public class SwipeToRefreshTarget
		{
			public Android.Support.V4.Widget.SwipeRefreshLayout Layout;
		}

		public static string Render()
		{
			Tappable.Clear();
			Entries.Clear();
			SearchBars.Clear();
			WebViews.Clear();
			Pullable.Clear();
			var sb = new StringBuilder();
			var page = Application.Current?.MainPage;
			if (!ActivityThread.Started)
				sb.AppendLine("(the app is in the background)");
			else if (page == null)
				sb.AppendLine("(no page)");
			else
				RenderPage(page, sb);
			foreach (var dialog in ActivityThread.Dialogs)
				sb.AppendLine("alert: " + dialog.Title + ": " + dialog.Message + " [" + ((dialog as AlertDialog)?.ButtonText ?? "OK") + "]");
			for (int i = 0; i < ActivityThread.Shade.Count; i++)
				sb.AppendLine("notification " + (i + 1) + ": " + ActivityThread.Shade[i].Value.Title + " - " + ActivityThread.Shade[i].Value.Text);
			foreach (var screen in ActivityThread.Screens)
				sb.AppendLine("system: " + Commands.Describe(screen));
			foreach (var link in ActivityThread.HandedOut)
				sb.AppendLine("handed to another app: " + link);
			return sb.ToString();
		}

		static void RenderPage(Page page, StringBuilder sb)
		{
			switch (page) {
				case NavigationPage navigation:
					RenderPage(navigation.CurrentPage, sb);
					break;
				case MasterDetailPage masterDetail:
					RenderPage(masterDetail.Detail, sb);
					if (masterDetail.IsPresented) {
						sb.AppendLine("side menu:");
						RenderPage(masterDetail.Master, sb);
					}
					break;
				case ContentPage content:
					sb.AppendLine("page: " + page.GetType().Name);
					RenderView(content.Content, sb, "  ");
					break;
				default:
					sb.AppendLine("page: " + page.GetType().Name);
					break;
			}
		}

		static string Glyphs(string text)
		{
			return string.Concat(text.Select(c => c >= '\uE000' && c <= '\uF8FF' ? "U+" + ((int)c).ToString("X4") : c.ToString()));
		}

		static string ImageName(ImageSource source)
		{
			return (source as FileImageSource)?.File;
		}

		static bool IsRed(Color color) { return color.R > 0.7 && color.G < 0.3 && color.B < 0.3; }

		static void AddButton(Button button, List<string> parts)
		{
			var name = !string.IsNullOrEmpty(button.Text) ? button.Text : ImageName(button.ImageSource);
			if (string.IsNullOrEmpty(name))
				return;
			var shown = IsRed(button.TextColor) ? "*" + name + "*" : name;
			parts.Add("[" + shown + "]" + (button.IsEnabled ? "" : " (disabled)"));
			if (button.IsEnabled)
				Tappable.Add(new KeyValuePair<string, Action>(name, () => ((IButtonController)button).SendClicked()));
		}

		static void RenderView(Element element, StringBuilder sb, string indent)
		{
			if (element == null)
				return;
			if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity == 0))
				return;
			var parts = new List<string>();
			switch (element) {
				case Label label:
					if (!string.IsNullOrEmpty(label.Text))
						sb.AppendLine(indent + Glyphs(label.Text));
					return;
				case Entry entry:
					Entries.Add(entry);
					var text = entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text;
					sb.AppendLine(indent + "entry \"" + entry.Placeholder + "\": " + text);
					return;
				case SearchBar search:
					SearchBars.Add(search);
					sb.AppendLine(indent + "search \"" + search.Placeholder + "\": " + search.Text);
					return;
				case Button button:
					AddButton(button, parts);
					if (parts.Count > 0)
						sb.AppendLine(indent + parts[0]);
					return;
				case ActivityIndicator indicator:
					if (indicator.IsRunning)
						sb.AppendLine(indent + "(busy)");
					return;
				case ListView list:
					RenderList(list, sb, indent);
					return;
				case WebView web:
					RenderWeb(web, sb, indent);
					return;
				case ScrollView scroll when scroll.Orientation == ScrollOrientation.Horizontal:
					foreach (var b in scroll.Descendants().OfType<Button>().Where(b => b.IsVisible))
						AddButton(b, parts);
					sb.AppendLine(indent + "categories: " + string.Join(" ", parts));
					return;
			}
			var renderer = element is VisualElement v ? Platform.GetRenderer(v) : null;
			if (renderer?.ViewGroup is Android.Support.V4.Widget.SwipeRefreshLayout refresh)
				Pullable.Add(new SwipeToRefreshTarget { Layout = refresh });
			if (renderer?.ViewGroup.GetChildAt(0) is Android.Gms.Ads.AdView ad)
				sb.AppendLine(indent + "ad banner " + ad.AdUnitId + ": " + ad.State);
			foreach (var child in ((IElementController)element).LogicalChildren)
				RenderView(child, sb, indent);
		}

		static void RenderList(ListView list, StringBuilder sb, string indent)
		{
			var cells = list.TemplatedItems.ToList();
			for (int row = 0; row < cells.Count; row++) {
				var cell = cells[row];
				var labels = ((cell as ViewCell)?.View.Descendants() ?? Enumerable.Empty<Element>()).OfType<Label>()
					.Where(l => l.IsVisible && !string.IsNullOrEmpty(l.Text)).Select(l => Glyphs(l.Text)).ToList();
				sb.AppendLine(indent + "row: " + string.Join(" ", labels));
				int index = row;
				Action tap = () => list.NotifyRowTapped(0, index, cell);
				foreach (var label in labels.Append(string.Join(" ", labels)))
					Tappable.Add(new KeyValuePair<string, Action>(label, tap));
			}
		}

		static void RenderWeb(WebView web, StringBuilder sb, string indent)
		{
			var control = Platform.GetRenderer(web)?.ViewGroup.GetChildAt(0) as Android.Webkit.WebView;
			if (control == null) {
				sb.AppendLine(indent + "web view (not shown)");
				return;
			}
			WebViews.Add(control);
			sb.AppendLine(indent + "web: " + control.Url + (control.Loading ? " (loading)" : ""));
			if (control.Loading)
				return;
			if (!string.IsNullOrEmpty(control.Title))
				sb.AppendLine(indent + "  title: " + control.Title);
			if (!string.IsNullOrEmpty(control.Body))
				sb.AppendLine(indent + "  text: " + control.Body);
			foreach (var link in control.Links)
				sb.AppendLine(indent + "  link: " + link.Key + " -> " + link.Value);
			if (control.Upload != null)
				sb.AppendLine(indent + "  upload: " + control.Upload);
		}
	}
}
