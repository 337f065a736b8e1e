/*
 * Builds the home screen and keeps it in step with what the user does. The header holds a menu
 * button, a search bar and a notification button with a count badge. Below it sit a horizontally
 * scrolling category bar, a pull-to-refresh web view and an ad view. Button taps and searches go
 * to callbacks handed to the constructor, while web view events are handled here. Category buttons
 * are mapped to Category objects: a tap loads that category's URL, and each finished load maps the
 * page URL back to a category to move the highlight. The badge count is read off the UI thread
 * after a 500 ms delay, triggered by the notification button or by Firebase messages that arrive
 * while the page is showing.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Android.Content;

namespace CalsaBex
{
	public class HomeViewPage: ContentPage
	{
		/// <summary>
		/// Used both as each category button's HeightRequest and as the absolute height of the
		/// category scroll view inside its holder layout.
		/// </summary>
		const int CATEGORY_BUTTON_HEIGHT = 38;
		/// <summary>
		/// Callbacks supplied by the owner. The click handlers skip a null callback, except
		/// categorySelectedAction, which is invoked without a check once a category is chosen.
		/// </summary>
		Action menuButtonAction;
		Action<string> searchAction;
		Action softBackButtonAction;
		Action notificationButtonAction;
		Action askButtonAction;
		Action writeButtonAction;
		Action<Category> categorySelectedAction;

		SearchBar searchBar;
		Label notificationCountLabel;
		ScrollView categoriesScrollView;
		StackLayout categoriesContainer;
		BetterWebView mainWebView;

		/// <summary>
		/// Keys are the buttons themselves, so two categories with the same name still get separate
		/// entries. setCategories fills the map and clearCategories empties it.
		/// </summary>
		Dictionary<Button, Category> buttonToCategoryMap = new Dictionary<Button, Category>();
		/// <summary>
		/// The button last given the active text color by switchActiveButtonTo. It is compared
		/// against match results so the same category is not selected again.
		/// </summary>
		Button activeButton;

		/// <summary>
		/// True while a delayed count update is pending. It keeps taps and messages from stacking
		/// up several timers.
		/// </summary>
		bool notificationUpdateTaskActive = false;

		/// <summary>
		/// Stores the callbacks, builds the view tree top to bottom, wires the event handlers and
		/// sets the badge state from the login status.
		/// </summary>
		public HomeViewPage (
			Action menuButtonAction,
			Action<string> searchAction,
			Action softBackButtonAction,
			Action notificationButtonAction,
			Action askButtonAction,
			Action writeButtonAction,
			Action<Category> categorySelectedAction
		)
		{
			this.menuButtonAction = menuButtonAction;
			this.searchAction = searchAction;
			this.softBackButtonAction = softBackButtonAction;
			this.notificationButtonAction = notificationButtonAction; 
			this.askButtonAction = askButtonAction;
			this.writeButtonAction = writeButtonAction;
			this.categorySelectedAction = categorySelectedAction;

			NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetHasBackButton(this, false);

			var menuButton = new Button {
				Text = "",
				Image = "QHIcon.png",
				ContentLayout = new Button.ButtonContentLayout (Button.ButtonContentLayout.ImagePosition.Left, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = StaticResources.homeViewBackgroundColor,
				BorderRadius = 0,
				WidthRequest = 95,
				Margin = new Thickness(2,0,0,0)
			};

			searchBar = new CustomizableSearchBar {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = StaticResources.homeViewBackgroundColor,
				CancelButtonColor = Color.White,
				MinimumWidthRequest = 40,
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label)) * 0.8,
				Placeholder = "Search...",
				TextColor = Color.FromHex("#555"),
				PlaceholderColor = Color.FromHex("#555"),
				Margin = new Thickness (0, 0, 0, -2),
				SearchCommand = new Command (() =>
				{
					// The query reaches searchAction already in URL query form: escaped, with spaces
					// as '+'. For example, "red car" becomes "red+car". An untouched bar searches "".
					OnSearchBarQuery (Uri.EscapeDataString (searchBar.Text ?? "").Replace("%20", "+"));
				})
			};

			var softBackButton = new Button {
				Text = "",
				Image = "BackIconBlack.png",
				ContentLayout = new Button.ButtonContentLayout (Button.ButtonContentLayout.ImagePosition.Left, 0),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = StaticResources.homeViewBackgroundColor,
				BorderRadius = 0,
				WidthRequest = 35,
				Margin = new Thickness (0,0,5,0)
			};

			var notificationButton = new Button {
				Text = "",
				Image = "music.png",
				ContentLayout = new Button.ButtonContentLayout (Button.ButtonContentLayout.ImagePosition.Left, 0),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = StaticResources.homeViewBackgroundColor,
				BorderRadius = 0,
				WidthRequest = 55,
				Margin = new Thickness (0,0,2,0)
			};

			notificationCountLabel = new Label {
				Text = "0",
				TextColor = StaticResources.homeViewNotificationCountTextColor,
				BackgroundColor = StaticResources.homeViewNotificationCountBackgroundColor,
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				InputTransparent = true
			};

			// AbsoluteLayoutFlags.All makes these bounds proportional. The button fills the whole
			// layout. The label is 40% wide and 35% tall, and its x is (parent width − label
			// width) × 0.8: with a 55-wide layout that is (55 − 22) × 0.8 = 26.4.
			AbsoluteLayout.SetLayoutBounds (notificationButton, new Rectangle (0,0,1,1));
			AbsoluteLayout.SetLayoutFlags (notificationButton, AbsoluteLayoutFlags.All);

			// InputTransparent on the label lets taps on the badge fall through to the button
			// underneath.
			AbsoluteLayout.SetLayoutBounds (notificationCountLabel, new Rectangle (0.8, 0.1, 0.4, 0.35));
			AbsoluteLayout.SetLayoutFlags (notificationCountLabel, AbsoluteLayoutFlags.All);

			var notificationButtonLayout = new AbsoluteLayout {
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					notificationButton,
					notificationCountLabel
				}
			};

			var headerView = new StackLayout {
				Orientation = StackOrientation.Horizontal, 
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				Children = {
					menuButton,
					searchBar,
					notificationButtonLayout
				},
				BackgroundColor = StaticResources.homeViewBackgroundColor,
				Margin = new Thickness (0, 0, 0, 0)
			};

			var headerSeparator = new StackLayout {
				HeightRequest = 1,
				BackgroundColor = StaticResources.homeViewSeparatorColor,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Center
			};

			categoriesContainer = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = StaticResources.homeViewCategoryBarBackgroundColor,
				Padding = new Thickness (0,0,0,0),
				Spacing = 20
			};

			// Both boxes start at zero size. Together with categoriesContainer, they are passed to
			// the CustomizableScrollView below.
			var categoriesLeftPaddingBox = new BoxView {
				Color = StaticResources.homeViewCategoryBarBackgroundColor,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Fill,
				WidthRequest = 0,
				HeightRequest = 0
			};

			var categoriesRightPaddingBox = new BoxView {
				Color = StaticResources.homeViewCategoryBarBackgroundColor,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Fill,
				WidthRequest = 0,
				HeightRequest = 0
			};

			var categoriesScrollViewContent = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = StaticResources.homeViewBackgroundColor,
				Padding = new Thickness(0, 0, 0, 0),
				Spacing = 0,
				Children =
				{
					categoriesLeftPaddingBox, categoriesContainer, categoriesRightPaddingBox
				}
			};

			categoriesScrollView = new CustomizableScrollView {
				Orientation = ScrollOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = StaticResources.homeViewCategoryBarBackgroundColor,
				Content = categoriesScrollViewContent,
				Margin = new Thickness (0, 0, 0, 0),
				HorizontalScrollbarEnabled = false,
				VerticalScrollbarEnabled = false,
				LeftPaddingBox = categoriesLeftPaddingBox,
				ContentContainer = categoriesContainer,
				RightPaddingBox = categoriesRightPaddingBox
			};

			var categoryScrollViewShadowLayout = new ShadowedStackLayout
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				BackgroundColor = Color.Transparent
			};

			// Only the position and width are proportional, so the scroll view spans the full
			// width at x = 0 while its height stays a fixed 38 units.
			AbsoluteLayout.SetLayoutBounds(categoriesScrollView, new Rectangle(0, 0, 1, CATEGORY_BUTTON_HEIGHT));
			AbsoluteLayout.SetLayoutFlags(categoriesScrollView, AbsoluteLayoutFlags.PositionProportional|AbsoluteLayoutFlags.WidthProportional);

			var categoriesScrollViewHolderLayout = new AbsoluteLayout
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Center,
				Children = { categoriesScrollView }
			};

			var categoriesSeparator = new StackLayout {
				HeightRequest = 1,
				BackgroundColor = StaticResources.homeViewSeparatorColor,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Center
			};

			// Starts on a blank page. Real content arrives only through navigateTo.
			mainWebView = new BetterWebView {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Source = new UrlWebViewSource{Url = "about:blank"},
				SourceUrl = "about:blank"
			};

			// Pulling down raises OnRefreshAction, which OnRefreshPulled turns into a reload of
			// mainWebView.
			var mainContentRefreshHolder = new SwipeToRefreshLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = mainWebView
			};

			var bottomSeparator = new StackLayout {
				HeightRequest = 1,
				BackgroundColor = StaticResources.homeViewSeparatorColor,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Center
			};

			var buttonAskQuestion = new Button{
				Text = "Ask a Question",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				BackgroundColor = StaticResources.homeViewLowerBarBackgroundColor,
				TextColor = StaticResources.homeViewButtonTextColor,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
				Margin = new Thickness (0, 0, 0, 0),
				BorderRadius = 0
			};

			var buttonWriteAnArticle = new Button {
				Text = "Publish",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill, 
				BackgroundColor = StaticResources.homeViewBackgroundColor,
				TextColor = StaticResources.homeViewButtonTextColor,
				FontAttributes = FontAttributes.Bold,
				Margin = new Thickness(0,0,0,0),
				BorderRadius = 0
			};

			var footerButtonContainer = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End,
				Spacing = 1,
				Children = { buttonAskQuestion },
				BackgroundColor = StaticResources.homeViewSeparatorColor
			};

			var adSeparator = new StackLayout {
				HeightRequest = 1,
				BackgroundColor = StaticResources.homeViewSeparatorColor,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End
			};

			var adMobView = new AdMobView
			{
				BackgroundColor = StaticResources.homeViewAdBarBackgroundColor,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End
			};

			// Children stack with no spacing. Only the refresh holder uses FillAndExpand
			// vertically, so the web view takes whatever height the header, category bar and ad
			// view leave over.
			var mainLayout = new StackLayout {
				Children = {
					headerView,
					headerSeparator,
					categoriesScrollViewHolderLayout,
					categoriesSeparator,
					mainContentRefreshHolder,
					adMobView
				},
				BackgroundColor = StaticResources.homeViewBackgroundColor,
				Spacing = 0
			};

			menuButton.Clicked += OnMenuButtonClicked;
			softBackButton.Clicked += OnSoftBackButtonClicked;
			notificationButton.Clicked += OnNotificationButtonClicked;

			mainWebView.LoadingFinished += OnWebviewLoadingFinished;
			mainWebView.LoginRequested += OnWebviewLoginRequested;
			mainContentRefreshHolder.OnRefreshAction += OnRefreshPulled;

			buttonAskQuestion.Clicked += OnAskButtonClicked;
			buttonWriteAnArticle.Clicked += OnWriteButtonClicked;

			// The badge stays hidden until updateNotificationCount finds a positive count.
			// Logged-out users get no notification area at all and no count request.
			if(!Settings.isLoggedIn)
			{
				notificationButton.IsVisible = false;
				notificationCountLabel.IsVisible = false;
				notificationButtonLayout.IsVisible = false;
			}
			else
			{
				notificationCountLabel.IsVisible = false;
				// This is an async void call, so the constructor returns before the count is read.
				updateNotificationCount();
			}

			Content = mainLayout;
		}

		/// <summary>
		/// Subscribing here and unsubscribing in OnDisappearing means Firebase messages only
		/// trigger updates while the page is showing. It also keeps exactly one subscription across
		/// repeated appear and disappear cycles.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			((App)Xamarin.Forms.Application.Current).firebaseClient.FirebaseMessageReceived += onFirebaseMessageReceived;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			((App)Xamarin.Forms.Application.Current).firebaseClient.FirebaseMessageReceived -= onFirebaseMessageReceived;
		}

		void OnMenuButtonClicked(object sender, EventArgs e)
		{
			if (menuButtonAction != null)	
				menuButtonAction.Invoke ();
		}

		void OnSearchBarQuery(string queryText)
		{
			if (searchAction != null)
				searchAction.Invoke(queryText);
		}

		void OnSoftBackButtonClicked(object sender, EventArgs e)
		{
			if (softBackButtonAction == null)
				return;

			softBackButtonAction.Invoke ();
		}

		/// <summary>
		/// After the callback runs, a delayed count refresh is scheduled, so the badge is read
		/// again 500 ms later.
		/// </summary>
		void OnNotificationButtonClicked(object sender, EventArgs e)
		{
			if (notificationButtonAction != null)
				notificationButtonAction.Invoke ();

			startNotificationUpdateDelayedTask ();
		}

		void OnRefreshPulled(object sender, EventArgs e)
		{
			mainWebView.refresh ();
		}

		/// <summary>
		/// Only successful loads are recorded in Settings.currentPage and used to sync the
		/// highlight. A failed load leaves both unchanged.
		/// </summary>
		void OnWebviewLoadingFinished(object sender, UrlEventArgs args)
		{
			if (args.success) {
				Settings.currentPage = args.url;
				selectCategoryByURL (args.url);
			}
		}

		/// <summary>
		/// Replaces the whole application's MainPage with a new NavigationPage around LogoutPage,
		/// with its bar hidden. This page stops being shown afterwards.
		/// </summary>
		void OnWebviewLoginRequested(object sender, EventArgs args)
		{
			var nP = new NavigationPage (new LogoutPage ());
			nP.BackgroundColor = StaticResources.appBackgroundColor;
			nP.BarBackgroundColor = StaticResources.appBackgroundColor;
			nP.BarTextColor = StaticResources.appTextColor;
			NavigationPage.SetHasNavigationBar(nP, false);
			Xamarin.Forms.Application.Current.MainPage = nP;
		}

		void OnAskButtonClicked (object sender, EventArgs e)
		{
			if (askButtonAction != null)
				askButtonAction.Invoke ();
		}

		void OnWriteButtonClicked (object sender, EventArgs e)
		{
			if (writeButtonAction != null)
				writeButtonAction.Invoke ();
		}

		/// <summary>
		/// The sender must be a button registered in buttonToCategoryMap, or the cast or the lookup
		/// throws. A category with a null pageURL is ignored entirely: no load, no highlight and no
		/// callback.
		/// </summary>
		void OnCategoryButtonClicked(object sender, EventArgs e)
		{
			var button = (Button)sender;
			var category = buttonToCategoryMap [button];
			var url = category.pageURL;

			if (url != null) {
				Settings.checkWeblogoutButAppLogin ();
				navigateTo (url);
				switchActiveButtonTo (button);
				categorySelectedAction.Invoke (category);
			}
		}

		/// <summary>
		/// Null scrolls back to the start, and any other button is centred. The animated scroll is
		/// started without being awaited.
		/// </summary>
		void scrollToCategoryButton(Button button)
		{
			if (button == null) {
				categoriesScrollView.ScrollToAsync (0, 0, true);
				return;
			}

			categoriesScrollView.ScrollToAsync (button, ScrollToPosition.Center, true);
		}

		/// <summary>
		/// Resets the previous button to the normal bar color before coloring the new one, then
		/// scrolls to it. Passing null only resets the color and scrolls back to the start.
		/// </summary>
		void switchActiveButtonTo(Button button)
		{
			if (activeButton != null)
				activeButton.TextColor = StaticResources.homeViewCategoryBarTextColor;

			if (button != null) {
				button.TextColor = StaticResources.homeViewActiveButtonTextColor;
				activeButton = button;
			}

			scrollToCategoryButton (button);
		}

		/// <summary>
		/// A 1-wide separator goes before every button except the first. For example, three
		/// categories give five children: button, separator, button, separator, button.
		/// </summary>
		Button addCategoryButton(string category, bool isFirst)
		{
			var button = new ResizableButton
			{
				Text = category,
				HeightRequest = CATEGORY_BUTTON_HEIGHT,
				BorderRadius = 0,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
				BackgroundColor = StaticResources.homeViewCategoryBarBackgroundColor,
				TextColor = StaticResources.homeViewCategoryBarTextColor,
				FontAttributes = FontAttributes.Bold
			};

			button.Clicked += OnCategoryButtonClicked;

			var categorySeparator = new ResizableButton
			{
				BorderWidth = 0,
				WidthRequest = 1,
				BackgroundColor = Color.FromHex("#aaa"),
				HeightRequest = 5,
				Margin = new Thickness(0, 5, 0, 5)
			};

			if (!isFirst)
				categoriesContainer.Children.Add(categorySeparator);

			categoriesContainer.Children.Add(button);

			return button;
		}

		/// <summary>
		/// Empties the map, resets the highlight and removes every button and separator. It then
		/// jumps to the start without animation.
		/// </summary>
		public void clearCategories()
		{
			buttonToCategoryMap.Clear();
			switchActiveButtonTo (null);
			categoriesContainer.Children.Clear();

			categoriesScrollView.ScrollToAsync (0, 0, false);
		}

		/// <summary>
		/// Rebuilds the bar from scratch in list order. With selectFirst, the first button is only
		/// highlighted: no URL is loaded and categorySelectedAction is not invoked. An empty list
		/// leaves the bar empty.
		/// </summary>
		public void setCategories(List<Category> categories, bool selectFirst)
		{
			clearCategories ();
			bool isFirst = true;

			foreach (var category in categories) {
				var button = addCategoryButton (category.Name, isFirst);

				buttonToCategoryMap.Add (button, category);

				if (isFirst && selectFirst) {
					Settings.checkWeblogoutButAppLogin ();
					switchActiveButtonTo (button);
				}

				isFirst = false;
			}
		}

		/// <summary>
		/// Matches by case-insensitive substring, skipping any category named "home". For example,
		/// a page at ".../news/item" selects a category whose pageURL is "/news". If nothing
		/// matches, the Home button is selected instead. The callback fires only when the active
		/// button actually changes.
		/// </summary>
		void selectCategoryByURL(string url)
		{
			if (url == null || url == "")
				return;

			// The Uri constructor throws on a relative or malformed page URL, so only absolute
			// URLs reach the matching loop.
			var urlObject = new Uri (url);

			bool success = false;

			//update category only if it isn't home
			foreach (var button in buttonToCategoryMap) {
				var category = button.Value;
				// A category without a URL matches no page; a relative one is read against the
				// page's URL.
				if (category.pageURL == null)
					continue;
				var categoryUrlObject = new Uri (urlObject, category.pageURL);

				if (url.ToLower().Contains(category.pageURL.ToLower()) && category.Name.ToLower () != "home") {
					success = true;

					if (activeButton != button.Key) {
						Settings.checkWeblogoutButAppLogin ();
						switchActiveButtonTo (button.Key);
						categorySelectedAction.Invoke (category);
					}
					// The first match in the bar's order wins, so nested URLs do not flip the
					// highlight on every load.
					break;
				}
			}

			// Fallback: any loaded page that matches no category selects the Home category, unless
			// Home is already active.
			if (!success) {
				//select Home button
				foreach (var button in buttonToCategoryMap) {
					var category = button.Value;
					if (category.Name.ToLower () == "home" && activeButton != button.Key) {
						Settings.checkWeblogoutButAppLogin ();
						switchActiveButtonTo (button.Key);
						categorySelectedAction.Invoke (category);
					}
				}
			}
		}

		/// <summary>
		/// Does nothing before the web view exists. Otherwise the URL is handed straight to the web
		/// view's loadURL.
		/// </summary>
		public void navigateTo(string url)
		{
			if (mainWebView == null)
				return;

			mainWebView.loadURL (url);			
		}

		/// <summary>
		/// Delegates to the web view's own history.
		/// </summary>
		public void navigateBack()
		{
			mainWebView.GoBack ();
		}

		/// <summary>
		/// The message content is not used. Any message simply schedules a count refresh.
		/// </summary>
		void onFirebaseMessageReceived(FirebaseMessage message)
		{
			startNotificationUpdateDelayedTask ();
		}

		/// <summary>
		/// Debounces updates. A tap at 0 ms and a message at 200 ms share one timer that fires at
		/// 500 ms, while a message at 600 ms starts a new one. The flag is cleared right after
		/// updateNotificationCount starts, before its read completes.
		/// </summary>
		void startNotificationUpdateDelayedTask()
		{
			if (notificationUpdateTaskActive != true) {
				notificationUpdateTaskActive = true;

				Device.StartTimer (new TimeSpan (0, 0, 0, 0, 500), () => {
					updateNotificationCount ();
					notificationUpdateTaskActive = false;
					return false; // don't repeat
				});
			}
		}

		/// <summary>
		/// Settings.getNotificationCount runs on the thread pool so the UI stays responsive. After
		/// the await, a positive count such as 7 shows "7" on the badge, while zero or a negative
		/// value hides it and resets the text to "0".
		/// </summary>
		async void updateNotificationCount()
		{
			var number = await System.Threading.Tasks.Task.Run(() =>
				{
					return Settings.getNotificationCount ();
				});

			if (number > 0) {
				notificationCountLabel.Text = "" + number;
				notificationCountLabel.IsVisible = true;
			} else {
				notificationCountLabel.Text = "0";
				notificationCountLabel.IsVisible = false;
			}
		}
	}
}
