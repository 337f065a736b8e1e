// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, FormsApplicationActivity, the renderer
// base classes and Platform, working on the real Forms core and the phone's main looper.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AActivity = global::Android.App.Activity;
using AContext = global::Android.Content.Context;
using AIntent = global::Android.Content.Intent;
using ABundle = global::Android.OS.Bundle;
using ALooper = global::Android.OS.Looper;
using AView = global::Android.Views.View;
using AViewGroup = global::Android.Views.ViewGroup;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
	}

	public static class Forms
	{
		public static AContext Context { get; private set; }
		public static bool IsInitialized { get; private set; }

		public static void Init(AActivity activity, ABundle bundle)
		{
			Context = activity;
			if (IsInitialized)
				return;
			Device.PlatformServices = new PhonePlatformServices();
			Device.Info = new PhoneDeviceInfo();
			DependencyService.Register<PhoneSystemResources>();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
			IsInitialized = true;
		}

		class PhoneDeviceInfo : DeviceInfo
		{
			/// <summary>
			/// Fixed sizes, unlike Forms on Android, which reads them from the device's display.
			/// </summary>
			public override Size PixelScreenSize => new Size(1080, 1920);
			public override Size ScaledScreenSize => new Size(360, 640);
			public override double ScalingFactor => 3;
		}

		class PhoneSystemResources : ISystemResourcesProvider
		{
			/// <summary>
			/// An empty dictionary, so the system styles that Forms on Android provides are
			/// missing.
			/// </summary>
			public IResourceDictionary GetSystemResources() { return new ResourceDictionary(); }
		}

		class LooperTicker : Ticker
		{
			bool enabled;
			protected override void EnableTimer()
			{
				enabled = true;
				ALooper.MainLooper.Post(Tick, 16);
			}
			protected override void DisableTimer() { enabled = false; }
			void Tick()
			{
				if (!enabled) return;
				SendSignals();
				ALooper.MainLooper.Post(Tick, 16);
			}
		}

		/// <summary>The phone's main thread, timers and named sizes, as Forms asks for them.</summary>
		class PhonePlatformServices : IPlatformServices
		{
			public bool IsInvokeRequired => !ALooper.MainLooper.IsCurrentThread;
			/// <summary>
			/// Always Light. Forms on Android follows the system's night mode.
			/// </summary>
			public OSAppTheme RequestedTheme => OSAppTheme.Light;
			public string RuntimePlatform => Device.Android;

			public void BeginInvokeOnMainThread(Action action) { ALooper.MainLooper.Post(action); }
			public Ticker CreateTicker() { return new LooperTicker(); }
			public Assembly[] GetAssemblies() { return AppDomain.CurrentDomain.GetAssemblies(); }

			public string GetHash(string input)
			{
				using (var md5 = MD5.Create())
					return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
			}

			public string GetMD5Hash(string input) { return GetHash(input); }
			public Color GetNamedColor(string name) { return Color.Default; }

			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
			{
				switch (size) {
					case NamedSize.Micro: return 10;
					case NamedSize.Small: return 14;
					case NamedSize.Medium: return 17;
					case NamedSize.Large: return 22;
					case NamedSize.Caption: return 12;
					case NamedSize.Title: return 24;
					default: return 14;
				}
			}

			/// <summary>
			/// Always a zero size. Forms on Android measures the native view.
			/// </summary>
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) { return new SizeRequest(new Size(0, 0)); }

			public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
			{
				var response = await new HttpClient().GetAsync(uri, cancellationToken);
				return await response.Content.ReadAsStreamAsync();
			}

			/// <summary>
			/// Throws in this stub. Forms on Android gives the application's isolated storage.
			/// </summary>
			public IIsolatedStorageFile GetUserStoreForApplication() { throw new NotSupportedException("No isolated storage on the phone stand-in"); }

			public void OpenUriAction(Uri uri) { Context.StartActivity(new AIntent(AIntent.ActionView, global::Android.Net.Uri.Parse(uri.ToString()))); }
			public void QuitApplication() { ((AActivity)Context).Finish(); }

			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				void tick()
				{
					if (callback())
						ALooper.MainLooper.Post(tick, (long)interval.TotalMilliseconds);
				}
				ALooper.MainLooper.Post(tick, (long)interval.TotalMilliseconds);
			}
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsApplicationActivity : AActivity
	{
		Application application;
		bool started, paused;

		protected void LoadApplication(Application app)
		{
			application = app;
			Application.Current = app;
			app.PropertyChanged += (sender, e) => {
				if (e.PropertyName == "MainPage")
					Platform.ShowPage(app.MainPage);
			};
			Platform.ShowPage(app.MainPage);
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (!started) {
				started = true;
				application?.SendStart();
			}
		}

		protected override void OnPause()
		{
			base.OnPause();
			paused = true;
			application?.SendSleep();
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (paused) {
				paused = false;
				application?.SendResume();
			}
		}

		/// <summary>The page may take the back key first; else the activity closes.</summary>
		public override void OnBackPressed()
		{
			if (application?.MainPage != null && application.MainPage.SendBackButtonPressed())
				return;
			base.OnBackPressed();
		}
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}
		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
	{
		public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement) { }
	}

	public interface IVisualElementRenderer : IRegisterable
	{
		VisualElement Element { get; }
		VisualElementTracker Tracker { get; }
		AViewGroup ViewGroup { get; }
		event EventHandler<VisualElementChangedEventArgs> ElementChanged;
		void SetElement(VisualElement element);
		SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint);
		void UpdateLayout();
	}

	public class VisualElementTracker
	{
		readonly IVisualElementRenderer renderer;
		public VisualElementTracker(IVisualElementRenderer renderer) { this.renderer = renderer; }
		/// <summary>
		/// Does nothing in this stub. In Forms the tracker lays out the native view to the
		/// element's bounds.
		/// </summary>
		public void UpdateLayout() { }
	}

	public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView> { }

	public static class ColorExtensions
	{
		public static global::Android.Graphics.Color ToAndroid(this Color color)
		{
			return new global::Android.Graphics.Color((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255), (int)(color.A * 255));
		}
	}

	public static class ViewExtensions
	{
		public static void RemoveFromParent(this AView view) { view.Parent?.RemoveView(view); }
	}

	public class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
	{
		public VisualElementRenderer() : base(Forms.Context) { }

		public TElement Element { get; private set; }
		public VisualElementTracker Tracker { get; private set; }
		public AViewGroup ViewGroup => this;
		VisualElement IVisualElementRenderer.Element => Element;
		public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

		public void SetElement(VisualElement element)
		{
			var old = Element;
			if (old != null)
				old.PropertyChanged -= OnPropertyChanged;
			Element = (TElement)element;
			if (Element != null)
				Element.PropertyChanged += OnPropertyChanged;
			if (Tracker == null)
				Tracker = new VisualElementTracker(this);
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
			ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(old, Element));
		}

		void OnPropertyChanged(object sender, PropertyChangedEventArgs e) { OnElementPropertyChanged(sender, e); }

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

		public SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
		{
			Measure(widthConstraint, heightConstraint);
			return new SizeRequest(new Size(MeasuredWidth, MeasuredHeight));
		}

		public void UpdateLayout() { Tracker?.UpdateLayout(); }
	}

	public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
	{
		public TNativeView Control { get; private set; }

		protected void SetNativeControl(TNativeView control)
		{
			if (Control != null)
				RemoveView(Control);
			Control = control;
			AddView(control);
		}
	}

	public class PageRenderer : VisualElementRenderer<Page> { }

	public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
		{
			base.OnElementChanged(e);
			if (Control == null && e.NewElement != null)
				SetNativeControl(new global::Android.Widget.Button(Context));
		}
	}

	public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			base.OnElementChanged(e);
			if (Control == null && e.NewElement != null)
				SetNativeControl(new global::Android.Widget.TextView(Context));
		}
	}

	public class SearchBarRenderer : ViewRenderer<SearchBar, global::Android.Widget.SearchView>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
		{
			base.OnElementChanged(e);
			if (Control == null && e.NewElement != null)
				SetNativeControl(new global::Android.Widget.SearchView(Context));
		}
	}

	/// <summary>Makes the Android web view, loads the element's Source and answers GoBack and Reload.</summary>
	public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
		{
			base.OnElementChanged(e);
			if (e.OldElement != null) {
				e.OldElement.GoBackRequested -= OnGoBackRequested;
				e.OldElement.ReloadRequested -= OnReloadRequested;
			}
			if (e.NewElement == null)
				return;
			if (Control == null)
				SetNativeControl(new global::Android.Webkit.WebView(Context));
			e.NewElement.GoBackRequested += OnGoBackRequested;
			e.NewElement.ReloadRequested += OnReloadRequested;
			Load();
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == WebView.SourceProperty.PropertyName)
				Load();
		}

		void Load()
		{
			if (Element.Source is UrlWebViewSource source && source.Url != null)
				Control.LoadUrl(source.Url);
		}

		void OnGoBackRequested(object sender, EventArgs e)
		{
			if (Control.CanGoBack())
				Control.GoBack();
		}

		void OnReloadRequested(object sender, EventArgs e) { Control.Reload(); }
	}

	/// <summary>Answers ScrollToAsync at once; there is no layout to scroll.</summary>
	public class ScrollViewRenderer : VisualElementRenderer<ScrollView>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<ScrollView> e)
		{
			base.OnElementChanged(e);
			if (e.OldElement != null)
				e.OldElement.ScrollToRequested -= OnScrollToRequested;
			if (e.NewElement != null)
				e.NewElement.ScrollToRequested += OnScrollToRequested;
			OnElementChanged(new VisualElementChangedEventArgs(e.OldElement, e.NewElement));
		}

		protected virtual void OnElementChanged(VisualElementChangedEventArgs e) { }

		void OnScrollToRequested(object sender, ScrollToRequestedEventArgs e)
		{
			var controller = (IScrollViewController)Element;
			if (e.Mode == ScrollToMode.Position)
				controller.SetScrolledPosition(e.ScrollX, e.ScrollY);
			controller.SendScrollFinished();
		}
	}

	/// <summary>Made for an element with no renderer of its own.</summary>
	public class DefaultRenderer : VisualElementRenderer<VisualElement> { }

	/// <summary>
	/// Makes the renderers of a page shown, and of its descendants, top-down, before the page appears.
	/// </summary>
	public class Platform
	{
		internal static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

		static Page shown;
		static readonly Dictionary<NavigationPage, Page> navigationCurrent = new Dictionary<NavigationPage, Page>();

		public static IVisualElementRenderer GetRenderer(VisualElement element) { return (IVisualElementRenderer)element.GetValue(RendererProperty); }

		public static IVisualElementRenderer CreateRenderer(VisualElement element)
		{
			var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element) ?? new DefaultRenderer();
			renderer.SetElement(element);
			return renderer;
		}

		static void Realize(Element element)
		{
			if (element is VisualElement visual && GetRenderer(visual) == null && Registrar.Registered.GetHandlerTypeForObject(visual) != null)
				visual.SetValue(RendererProperty, CreateRenderer(visual));
			if (element is NavigationPage navigation && !navigationCurrent.ContainsKey(navigation)) {
				navigationCurrent[navigation] = navigation.CurrentPage;
				navigation.PropertyChanged += OnNavigationChanged;
			}
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				Realize(child);
			if (element is ListView list && realizedLists.Add(list)) {
				RealizeCells(list);
				((System.Collections.Specialized.INotifyCollectionChanged)list.TemplatedItems).CollectionChanged += (sender, e) => RealizeCells(list);
			}
		}

		static readonly HashSet<ListView> realizedLists = new HashSet<ListView>();

		/// <summary>The list's rows are made through its own cell template, each with its renderers.</summary>
		static void RealizeCells(ListView list)
		{
			foreach (var cell in list.TemplatedItems.OfType<ViewCell>().ToList())
				Realize(cell.View);
		}

		static void OnNavigationChanged(object sender, PropertyChangedEventArgs e)
		{
			var navigation = (NavigationPage)sender;
			if (e.PropertyName != "CurrentPage" || navigationCurrent[navigation] == navigation.CurrentPage)
				return;
			var old = navigationCurrent[navigation];
			navigationCurrent[navigation] = navigation.CurrentPage;
			Realize(navigation.CurrentPage);
			old?.SendDisappearing();
			navigation.CurrentPage?.SendAppearing();
		}

		static void OnDescendantAdded(object sender, ElementEventArgs e) { Realize(e.Element); }

		static void Appear(Page page)
		{
			page.SendAppearing();
			if (page is MasterDetailPage md) {
				Appear(md.Master);
				Appear(md.Detail);
			}
		}

		static void Disappear(Page page)
		{
			page.SendDisappearing();
			if (page is MasterDetailPage md) {
				Disappear(md.Master);
				Disappear(md.Detail);
			}
		}

		internal static void ShowPage(Page page)
		{
			if (page == shown)
				return;
			var old = shown;
			shown = page;
			if (old != null) {
				old.DescendantAdded -= OnDescendantAdded;
				Disappear(old);
			}
			if (page == null)
				return;
			Realize(page);
			page.DescendantAdded += OnDescendantAdded;
			Appear(page);
		}
	}
}
