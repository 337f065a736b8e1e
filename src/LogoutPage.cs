/*
 * Shows a logout screen, runs the logout each time the page appears, and then swaps the app's main
 * page for a new login navigation stack. The constructor hands the auth manager only logout
 * callbacks, and both of them end in goToLoginPage. So a failed logout still leads the user back
 * to the login screen.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace CalsaBex
{
    class LogoutPage : ContentPage
    {
        AuthManager authManager;
        ActivityIndicator activityIndicator;

        public LogoutPage()
        {
            // Only the last two callback slots, the logout success and failure handlers, are
            // filled. The login slots stay null.
            authManager = new AuthManager(null, null, OnLogoutSuccess, OnLogoutFailed);

            initLayout();
        }

        private void initLayout()
        {
            this.BackgroundColor = StaticResources.appBackgroundColor;
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetBackButtonTitle(this, "");

            Image appIconImage;
            Label titleLabel1, titleLabel2;

            // Fills the header icon and the two title labels through out parameters, so the header
            // matches the login page's.
            StartLoginPage.getTitleComponents(out appIconImage, out titleLabel1, out titleLabel2);

            Label loggingOutLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,

                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),

                TextColor = StaticResources.appTextColor,
                Text = "Logging out",
            };

            // When no user is logged in, the label is blanked and only the spinner is shown.
            if (!Settings.isLoggedIn)
            {
                loggingOutLabel.Text = "";
            }
            

            activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,

                IsRunning = true
            };

            StackLayout logoutLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                    loggingOutLabel,
                    activityIndicator
                }
            };

            StackLayout mainLayout = new StackLayout
            {
                Margin = new Thickness(0, 20, 0, 0),
                Children = {
                    appIconImage,
                    titleLabel1,
                    titleLabel2,
                    logoutLayout
                }
            };

            Image backgroundImage = new Image { Aspect = Aspect.Fill, Source = "PriviTroBackground.png" };

            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);

            AbsoluteLayout.SetLayoutBounds(backgroundImage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(backgroundImage, AbsoluteLayoutFlags.All);

            // The background image is added first so mainLayout draws over it. Both fill the page
            // because bounds (0,0,1,1) with the All flag are proportional.
            AbsoluteLayout absoluteLayout = new AbsoluteLayout
            {
                Children =
                {
                    backgroundImage,
                    mainLayout
                }
            };

            Content = absoluteLayout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Console.WriteLine("Logging out...");
            // This runs in OnAppearing rather than the constructor, so the logout request repeats
            // whenever the page reappears.
            authManager.logOut();
        }

        public void SetAuthUI(AuthManagerUI ui)
        {
            authManager.setUserInterface(ui);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        // Logout callbacks

        private void OnLogoutSuccess()
        {
            goToLoginPage();
        }


        /// <summary>
        /// The failure reason is only written to the console. Navigation goes ahead exactly as on
        /// success.
        /// </summary>
        private void OnLogoutFailed(string reason)
        {
            Console.WriteLine("Logout error: " + reason);
            goToLoginPage();
        }

        private void goToLoginPage()
        {
            // Opacity 0 hides the spinner but keeps its space, so the layout does not shift before
            // the page swap.
            activityIndicator.Opacity = 0;

            // The swap is deferred by 100 ms on a one-shot timer. Returning false stops it from
            // firing again.
            Device.StartTimer(new TimeSpan(0,0,0,0,100), () => 
            {
                NavigationPage page = new NavigationPage(new StartLoginPage());
                page.BackgroundColor = StaticResources.appBackgroundColor;
                page.BarBackgroundColor = StaticResources.appBackgroundColor;
                page.BarTextColor = StaticResources.appTextColor;
                NavigationPage.SetHasNavigationBar(page, false);
                // Replacing MainPage discards the current navigation stack, including this page.
                Application.Current.MainPage = page;
                return false;
            });
        }
    }
}
