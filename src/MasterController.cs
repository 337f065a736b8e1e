/*
 * Builds the main screen as a master-detail page, with a menu page as the master and the home page
 * wrapped in a navigation page as the detail. The callbacks handed to both pages lead back here,
 * where each one becomes a navigation of the home page to a URL. The selected category is kept in
 * one field that the notification, ask and write handlers read, and they do nothing until a
 * category has been chosen. At start-up the first category is selected and the last page saved in
 * Settings reopens, or the main website if none was saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CalsaBex
{
    public class MasterController : MasterDetailPage
    {
        /// <summary>
        /// Null until OnCategorySelected runs; if the constructor gets an empty list it stays null,
        /// so the notification, ask and write buttons do nothing.
        /// </summary>
        Category currentCategory;

        HomeViewPage homeView;
        MenuPage menuView;        

        public MasterController(List<Category> categoryList)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            MasterBehavior = MasterBehavior.SplitOnLandscape;

            // The menu must exist before OnCategorySelected is called below, because that handler
            // fills the menu's subcategory list.
            menuView = new MenuPage(OnSubCategorySelected);
            NavigationPage.SetHasNavigationBar(menuView, false);
            NavigationPage.SetHasBackButton(menuView, false);

            Master = menuView;

            homeView = new HomeViewPage(OnMenuButtonClicked, OnSearchBarQuery, OnSoftBackButtonClicked, OnNotificationButtonClicked, OnAskButtonClicked, OnWriteButtonClicked, OnCategorySelected);
            NavigationPage homeViewNav = new NavigationPage(homeView);
            NavigationPage.SetHasNavigationBar(homeViewNav, false);
            NavigationPage.SetHasBackButton(homeViewNav, false);

            Detail = homeViewNav;

            IsGestureEnabled = true;
            IsPresentedChanged += onMenuPresentedChanged;

            homeView.setCategories(categoryList, true);
            currentCategory = null;
            if (categoryList.Count > 0)
            {
                OnCategorySelected(categoryList.First());
            }

            // Reopens the page saved in Settings.currentPage when there is one, otherwise the main
            // website URL.
            if (Settings.currentPage != null)
            {
                homeView.navigateTo(Settings.currentPage);
            }
            else
            {
                homeView.navigateTo(Settings.MainWebsiteURL);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            // Records in Settings, each time this page appears, that the main window is the one in
            // front.
            Settings.currentWindow = Settings.AppWindows.MainWindow;
        }

        private void onMenuPresentedChanged(object sender, EventArgs e)
        {
        }

		/// <summary>
		/// An open menu is closed first; only when it is already closed does back step through the
		/// home view's history. Returning true stops the platform's own back handling in both
		/// cases.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
            if (IsPresented)
            {
                IsPresented = false;
            }
            else
            {
                OnSoftBackButtonClicked();
            }

            return true;
        }

        private void OnSoftBackButtonClicked()
        {
            homeView.navigateBack();
        }

        private void OnNotificationButtonClicked()
        {
            if (currentCategory != null)
            {
                // The notification URL comes from the current category's pageURL.
                String notificationURL = Settings.getURLNotification(currentCategory.pageURL);
                Settings.checkWeblogoutButAppLogin();
                homeView.navigateTo(notificationURL);
            }
        }

        private void OnMenuButtonClicked()
        {
            IsPresented = true;
        }

        private void OnSearchBarQuery(string queryText)
        {
            String searchURL = Settings.getURLSearch(queryText);
            homeView.navigateTo(searchURL);
        }

        /// <summary>
        /// Each button shows the URL's label, or the raw URL when it has none, so with three URLs
        /// where only index 1 lacks a label the sheet shows label0, url1, label2. The chosen text
        /// is mapped back to a URL with getUrlForLabel. Dismissing the sheet (null) or pressing
        /// Cancel does nothing. As async void, callers return at once and never see its result.
        /// </summary>
        private async void showPopupMenu(Menu menu, string popupTitle, Action<string> onSelectedAction)
        {
            string [] labels = new string[menu.getUrlCount()];
            for (int i = 0; i < menu.getUrlCount(); ++i)
            {
                if (menu.hasUrlLabel(i))
                {
                    labels[i] = menu.getUrlLabelAt(i);
                }
                else
                {
                    labels[i] = menu.getUrlAt(i);
                }
            }

            var action = await this.DisplayActionSheet(popupTitle, "Cancel", null, labels);
            Console.WriteLine("Selected: " + action);
            //result should be the button pressed unless Cancel was pressed
            if (action != null)
            {
                if (action != "Cancel")
                {
                    string selectedUrl = menu.getUrlForLabel(action);
                    if (selectedUrl != null)
                    {
                        onSelectedAction(selectedUrl);
                    }
                    else
                    {
                        Console.WriteLine("Url for label '" + action + "' is NULL!");
                    }
                }
            }
        }



        private void OnAskButtonClicked()
        {
            if (currentCategory == null)
            {
                return;
            }

            Menu askActions = currentCategory.getInAppAction(Settings.InAppActions.Ask);
            if (askActions != null)
            {

                System.Console.WriteLine("Ask url count: " + askActions.getUrlCount());
                // One URL opens directly, several show a picker, and zero does nothing.
                if (askActions.getUrlCount() == 1)
                {
                    homeView.navigateTo(askActions.getDefaultURL());
                }
                else if (askActions.getUrlCount() > 1)
                {
                    showPopupMenu(askActions, "Select category", (String url) =>
                    {
                        homeView.navigateTo(url);
                    });
                }
            }
        }

        private void OnWriteButtonClicked()
        {
            if (currentCategory == null)
            {
                return;
            }

            Menu writeActions = currentCategory.getInAppAction(Settings.InAppActions.Write);
            if (writeActions != null)
            {
                // Same choice as for Ask, but over the Write actions.
                System.Console.WriteLine("Write url count: " + writeActions.getUrlCount());
                if (writeActions.getUrlCount() == 1)
                {
                    homeView.navigateTo(writeActions.getDefaultURL());
                }
                else if (writeActions.getUrlCount() > 1)
                {
                    showPopupMenu(writeActions, "Select category", (String url) =>
                    {
                        homeView.navigateTo(url);
                    });
                }
            }
        }

        /// <summary>
        /// Only swaps the menu's subcategory list and the current category; it does not navigate.
        /// </summary>
        private void OnCategorySelected(Category selectedCategory)
        {
            menuView.setSubCategories(selectedCategory.SubCategories);
            currentCategory = selectedCategory;
        }

        /// <summary>
        /// Opens the subcategory's default URL and then hides the menu.
        /// </summary>
        private void OnSubCategorySelected(Menu selectedPage)
        {
            homeView.navigateTo(selectedPage.getDefaultURL());
            IsPresented = false;
        }

        /// <summary>
        /// Public entry for other code to open a URL; the menu is hidden before navigating.
        /// </summary>
        public void navigateTo(string url)
        {
            IsPresented = false;
            homeView.navigateTo(url);
        }
    }
}
