/*
 * Shows a loading screen over the background image while the category list is obtained, then
 * replaces the app's main page. On each appearance it takes the cached categories from Settings
 * and checks off the UI thread whether the site list needs updating. If there is no cache or an
 * update is due, it rebuilds the list on a background task from the site list and each site's menu
 * file. Success caches the list and opens MasterController, navigated to the constructor's URL if
 * one was given; an empty or null result shows an error and switches to LogoutPage after two
 * seconds. A missing siteList.json marks a first load, which gets longer text and a longer delay.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Xamarin.Forms;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace CalsaBex
{
	public class MasterControllerLoadingPage : ContentPage
	{
		private List<Category> categoryList;
		/// <summary>
		/// Null unless the second constructor is used; when set, MasterController is navigated to
		/// it after it becomes the main page.
		/// </summary>
		private string mainWebviewUrl;
	
		Label infoLabel;
		ActivityIndicator activityIndicator;

		public MasterControllerLoadingPage()
		{
			initLayout();
		}

		public MasterControllerLoadingPage(string mainWebviewUrl)
		{
			this.mainWebviewUrl = mainWebviewUrl;
			initLayout();
		}

		private void initLayout()
		{
			BackgroundColor = StaticResources.appBackgroundColor;
			NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetBackButtonTitle(this,"");
		
			Image titleRowImage;
			Label titleLabel1;
			Label titleLabel2;
			StartLoginPage.getTitleComponents(out titleRowImage, out titleLabel1, out titleLabel2);

			infoLabel = new Label()
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label)),
				TextColor = StaticResources.appTextColor,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = "Loading app data"
			};

			this.activityIndicator = new ActivityIndicator()
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				IsRunning = true
			};

			var stack = new StackLayout()
			{
				Margin = new Thickness(0, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children = { infoLabel, activityIndicator},
			};

			var titleFrame = new StackLayout()
			{
				Margin = new Thickness(0, 20, 0, 0),
				Children = {titleRowImage, titleLabel1, titleLabel2, stack}
			};


			var backgroundImage = new Image () 
			{
				Aspect = Aspect.AspectFill, 
				Source = "PriviTroBackground.png" 
			};

			AbsoluteLayout.SetLayoutBounds(titleFrame, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(titleFrame, AbsoluteLayoutFlags.All);

			AbsoluteLayout.SetLayoutBounds(backgroundImage, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(backgroundImage, AbsoluteLayoutFlags.All);

			var absLayout = new AbsoluteLayout ();
			absLayout.Children.Add(backgroundImage);
			absLayout.Children.Add(titleFrame);

			// Without a stored site list a first download is expected, so the label warns that it
			// takes time.
			if (!File.Exists(Path.Combine(Settings.getApplicationPath(), "siteList.json")))
			{
				infoLabel.Text = "Loading app data" + Environment.NewLine + "(Takes time on first loading)";
				infoLabel.FontAttributes = FontAttributes.None;
				infoLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
			}
		
			Content = absLayout;
		}
	
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Called on every appearance, so returning to this page rechecks and may reload the
			// categories.
			this.loadCategoriesAsync();
			Settings.checkWeblogoutButAppLogin();
		}

		/// <summary>
		/// Returns null only when the site list had to be downloaded and the download failed; with
		/// an existing file, an update is applied when needsUpdate is set. Sites whose menu file
		/// yields null are left out, and each remaining site becomes one Category with its menus
		/// split by type. Example: menus of types Primary, InApp and an unknown type give one
		/// primary, no secondary and one in-app entry, and the unknown one is only logged.
		/// </summary>
		private List<Category> loadCategoriesSync(bool needsUpdate, string newSiteListVersion)
		{
			List<Category> newCategoryList = new List<Category>();
			List<Site> siteList;

			if (File.Exists(Path.Combine(Settings.getApplicationPath(), "siteList.json")))
			{
				if (needsUpdate)
				{
					Settings.updateSiteList(newSiteListVersion);
				}

				siteList = Settings.getSiteListFromFile();
			}
			else
			{
				if (!Settings.downloadSiteList(newSiteListVersion))
				{
					return null;
				}

				siteList = Settings.getSiteListFromFile();
			}

			foreach (Site site in siteList)
			{
				List<Menu> menuList = Settings.getMenuListFromFile(site.shortname);
				if (menuList != null)
				{
					List<Menu> primaryList = new List<Menu>();
					List<Menu> secondaryList = new List<Menu>();
					List<Menu> inappList = new List<Menu>();
				
					foreach (Menu menu in menuList)
					{
						if (menu.type == Settings.MenuTypes.Primary)
						{
							primaryList.Add(menu);
						}
						else if (menu.type == Settings.MenuTypes.Secondary)
						{
							secondaryList.Add(menu);
						}
						else if (menu.type == Settings.MenuTypes.InApp)
						{
							inappList.Add(menu);
						}
						else
						{
							System.Console.WriteLine("Unsupported menu type: '" + menu.type + "'");
						}
					}

					newCategoryList.Add(new Category(site.longname, site.url, primaryList, secondaryList, inappList));
				}
			}

			return newCategoryList;
		}

		private async void loadCategoriesAsync()
		{
			List<Category> tempList = Settings.getCategoryList();
			string newSiteListVersion = null;
			// newSiteListVersion is an out argument assigned inside the lambda; it is read only
			// after the await, once the task has finished.
			bool siteListNeedsUpdate = await Task.Run(() => Settings.siteListNeedsUpdating(out newSiteListVersion));

			// A cached list is reused unchanged unless the site list reports that it needs
			// updating.
			if(tempList == null || siteListNeedsUpdate)
			{
				tempList = await Task.Run(() => loadCategoriesSync(siteListNeedsUpdate, newSiteListVersion));

				// An empty list counts as a failure, like null, and is not cached.
				if (tempList != null && tempList.Count > 0)
				{
					Settings.setCategoryList(tempList);
				}
				else
				{
					onCategoriesLoadFailed();
				
					return;
				}
			}

			this.categoryList = tempList;

			onCategoriesLoaded();
		}

		private void onCategoriesLoaded()
		{
			activityIndicator.Opacity = 0;

			// Example: with the file present the page switches after 100 ms, otherwise after 2000
			// ms; both timer callbacks return false so they run once.
			if (File.Exists(Path.Combine(Settings.getApplicationPath(), "siteList.json")))
			{
				Device.StartTimer(new TimeSpan(0, 0, 0, 0, 100), () =>
				{
					MasterController appPage = new MasterController(this.categoryList);
					Application.Current.MainPage = appPage;

					if (mainWebviewUrl != null)
					{
						appPage.navigateTo(mainWebviewUrl);
					}
					return false;
				});
			}
			else
			{
				Device.StartTimer(new TimeSpan(0, 0, 0, 0, 2000), () =>
				{
					MasterController appPage = new MasterController(this.categoryList);
					Application.Current.MainPage = appPage;

					if (mainWebviewUrl != null)
					{
						appPage.navigateTo(mainWebviewUrl);
					}
					return false;
				});
			}
		}

		private void onCategoriesLoadFailed()
		{
			activityIndicator.Opacity = 0;
			infoLabel.Text = "Could not load app data. " + Environment.NewLine + "Check yout internet connection.";

			// The message stays visible for two seconds before LogoutPage, wrapped in a navigation
			// page without a bar, becomes the main page.
			Device.StartTimer(new TimeSpan(0, 0, 0, 0, 2000), () =>
			{
				var logoutNavi = new NavigationPage(new LogoutPage())
				{
					BackgroundColor = StaticResources.appBackgroundColor,
					BarBackgroundColor = StaticResources.appBackgroundColor,
					BarTextColor = StaticResources.appTextColor
				};
				NavigationPage.SetHasNavigationBar(logoutNavi, false);

				Application.Current.MainPage = logoutNavi;
						
				return false;
			});
		}
	}
}
