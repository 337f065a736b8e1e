/*
 * Builds a side menu page with a header label, a separator, a list of menu entries and a column of
 * account buttons, all on the menu background color. Choosing a list entry, or tapping the My
 * Account or My Messages button, hands a Menu to the callback given to the constructor. Login and
 * Logout instead replace the application's main page with a new navigation page. The constructor
 * reads Settings.isLoggedIn once to decide which buttons show and whether the header shows the
 * login name, and setSubCategories can later replace the list's entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Xamarin.Forms;

namespace CalsaBex
{
    public class MenuPage : ContentPage
    {
        /// <summary>
        /// The list's ItemsSource, so adding or clearing entries here updates the shown list
        /// without assigning ItemsSource again.
        /// </summary>
        ObservableCollection<Menu> categories;
        ListView subCategoryList;

        /// <summary>
        /// Receives the chosen Menu; it may be null, and each handler that would call it then
        /// returns without acting.
        /// </summary>
        Action<Menu> subCategorySelectedAction;

        /// <summary>
        /// Fixed entries built once from the links in Settings and passed to the callback by the
        /// account buttons instead of through the list.
        /// </summary>
        Menu myMessagesPage, myAccountPage;

        public MenuPage( Action<Menu> subCategorySelectedAction )
        {
            this.subCategorySelectedAction = subCategorySelectedAction;

            Title = "Menu";
            Icon = "empty.png";
            Padding = new Thickness(0, 0);
            BackgroundColor = StaticResources.menuBackgroundColor;

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            categories = new ObservableCollection<Menu>();

            // The list starts with this single entry with an empty name, which stays until
            // setSubCategories replaces the contents.
            Menu home = new Menu ("", "Main", "about:blank");
            categories.Add (home);

            myMessagesPage = new Menu ("My Messages", "Main", Settings.MyMessagesLink);
            myAccountPage = new Menu ("My Account", "Main", Settings.MyAccountLink);

            Label menuList = new Label
            {
                Text = "Menu List",
                TextColor = StaticResources.appTextColor,
                BackgroundColor = StaticResources.menuBackgroundColor,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            // A fixed 140-unit line under the header; the logged-in branch below stretches it
            // across the width instead.
            BoxView separator = new BoxView
            {
                WidthRequest = 140,
                HeightRequest = 2,
                BackgroundColor = StaticResources.menuSeparatorColor,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0,0,25,15)
            };

            // Each entry is drawn with MenuListCell; FillAndExpand lets the list take the height
            // the header and buttons leave free.
            subCategoryList = new ListView
            {
                ItemsSource = categories,
                ItemTemplate = new DataTemplate(typeof(MenuListCell)),
                BackgroundColor = StaticResources.menuBackgroundColor,
                SeparatorColor = StaticResources.menuBackgroundColor,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Created hidden, and neither login branch below changes that, so this button does not
            // show.
            Button settingsButton = new ResizableButton
            {
                Text = "Settings",
                TextColor = StaticResources.appTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = StaticResources.menuBackgroundColor,
                BorderWidth = 0,
                BorderRadius = 0,
                HeightRequest = 35,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0,0,0,0),
                TextHorizontalAlignment = ButtonTextAlignment.ALIGN_LEFT,
                IsVisible = false
            };

            Button loginButton = new ResizableButton
            {
                Text = "Login",
                TextColor = StaticResources.appTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = StaticResources.menuBackgroundColor,
                BorderWidth = 0,
                BorderRadius = 0,
                HeightRequest = 35,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0,0,0,0),
                TextHorizontalAlignment = ButtonTextAlignment.ALIGN_LEFT
            };

            Button myAccountButton = new ResizableButton
            {
                Text = myAccountPage.name,
                TextColor = StaticResources.appTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = StaticResources.menuBackgroundColor,
                BorderWidth = 0,
                BorderRadius = 0,
                HeightRequest = 35,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0,0,0,0),
                TextHorizontalAlignment = ButtonTextAlignment.ALIGN_LEFT
            };

            Button myMessagesButton = new ResizableButton
            {
                Text = myMessagesPage.name,
                TextColor = StaticResources.appTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = StaticResources.menuBackgroundColor,
                BorderWidth = 0,
                BorderRadius = 0,
                HeightRequest = 35,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0,0,0,0),
                TextHorizontalAlignment = ButtonTextAlignment.ALIGN_LEFT
            };

            Button logoutButton = new ResizableButton
            {
                Text = "Logout",
                TextColor = StaticResources.appTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = StaticResources.menuBackgroundColor,
                BorderWidth = 0,
                BorderRadius = 0,
                HeightRequest = 35,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0,0,0,0),
                TextHorizontalAlignment = ButtonTextAlignment.ALIGN_LEFT
            };

            // The order of Children is the top-to-bottom order on screen, with the list between
            // the header and the buttons.
            StackLayout menuLayout = new StackLayout
            {
                Children = { menuList, separator, subCategoryList, settingsButton, loginButton, myAccountButton, myMessagesButton, logoutButton },
                Margin = new Thickness(25, 25, 0, 25),
                BackgroundColor = StaticResources.menuBackgroundColor
            };

            subCategoryList.ItemSelected += OnSubCategoryListItemSelected;

            settingsButton.Clicked += OnSettingsButtonClicked;
            loginButton.Clicked += OnLoginButtonClicked;
            myAccountButton.Clicked += OnMyAccountButtonClicked;
            myMessagesButton.Clicked += OnMyMessagesButtonClicked;
            logoutButton.Clicked += OnLogoutButtonClicked;

            // Visibility is set once here; a later change to Settings.isLoggedIn does not update
            // this page, which is why the click handlers check the flag again.
            if (!Settings.isLoggedIn)
            {
                myAccountButton.IsVisible = false;
                myMessagesButton.IsVisible = false;
                logoutButton.IsVisible = false;
            }
            else
            {
                // When logged in, the header shows the login name in place of "Menu List".
                menuList.Text = Settings.loginName;
                separator.HorizontalOptions = LayoutOptions.FillAndExpand;
                loginButton.IsVisible = false;
            }
            Content = menuLayout;
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the hardware back button does nothing
        /// on this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        void OnSubCategoryListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises ItemSelected again with a null item; this check
            // ends that second call before the callback runs twice.
            if (subCategorySelectedAction == null || e.SelectedItem == null)
                return;

            Menu selectedMenu = (Menu)e.SelectedItem;
            // ItemSelected fires only when the selection changes, so clearing it lets the same
            // entry be tapped again.
            subCategoryList.SelectedItem = null;

            subCategorySelectedAction.Invoke(selectedMenu);
        }

        void OnSettingsButtonClicked(object sender, EventArgs e)
        {
            if (subCategorySelectedAction == null)
                return;
        }

        void OnLoginButtonClicked(object sender, EventArgs e)
        {
            // Checked per click as well as through the button's visibility, since the flag may
            // change after the page was built.
            if (Settings.isLoggedIn)
                return;

            // Login replaces the whole main page rather than pushing onto a navigation stack, so
            // this menu is no longer shown; the new page gets the app colors and no navigation
            // bar.
            NavigationPage nextPage = new NavigationPage(new StartLoginPage());
            nextPage.BackgroundColor = StaticResources.appBackgroundColor;
            nextPage.BarBackgroundColor = StaticResources.appBackgroundColor;
            nextPage.BarTextColor = StaticResources.appTextColor;

            NavigationPage.SetHasNavigationBar(nextPage, false);

            Application.Current.MainPage = nextPage;
        }

        void OnMyAccountButtonClicked(object sender, EventArgs e)
        {
            // The button is hidden when logged out, but the flag is checked again because the
            // page's visibility was fixed at construction.
            if (subCategorySelectedAction == null || !Settings.isLoggedIn)
                return;

            subCategorySelectedAction.Invoke(myAccountPage);
        }

        void OnMyMessagesButtonClicked(object sender, EventArgs e)
        {
            // Same checks as My Account, passing the messages entry built in the constructor.
            if (subCategorySelectedAction == null || !Settings.isLoggedIn)
                return;

            subCategorySelectedAction.Invoke(myMessagesPage);
        }

        void OnLogoutButtonClicked(object sender, EventArgs e)
        {
            // Mirrors the login flow with LogoutPage, and runs only while Settings reports a
            // login.
            if (!Settings.isLoggedIn)
                return;

            NavigationPage nextPage = new NavigationPage(new LogoutPage());
            nextPage.BackgroundColor = StaticResources.appBackgroundColor;
            nextPage.BarBackgroundColor = StaticResources.appBackgroundColor;
            nextPage.BarTextColor = StaticResources.appTextColor;

            NavigationPage.SetHasNavigationBar(nextPage, false);

            Application.Current.MainPage = nextPage;
        }

        /// <summary>
        /// Replaces the entries in place: the collection is cleared, then each new item is added in
        /// order, each change updating the bound list. An empty list leaves the menu empty, and a
        /// null argument throws at the foreach after the old entries are already gone.
        /// </summary>
        public void setSubCategories( List<Menu> newCategories )
        {
            categories.Clear ();

            foreach (Menu cat in newCategories) {
                categories.Add (cat);
            }
        }
    }
}
