/*
 * Builds the signed-out start screen and drives its three login buttons. The constructor places
 * the shared title parts and the buttons over a full-page background image and wires each button.
 * Facebook and Google call into an AuthManager whose success and failure callbacks live here,
 * while email pushes MailLoginPage. updateButtons recomputes every button's enabled state and text
 * colour from runningButton and authUI, which stays null until SetAuthUI is called. A successful
 * login replaces the application's main page; a failed one clears runningButton so the buttons
 * come back.
 */
using System;
using Xamarin.Forms;

namespace CalsaBex
{
    /// <summary>
    /// The first page for a signed-out user: Facebook, Google or email login. The social buttons need
    /// the platform's sign-in UI, which the page renderer hands in through SetAuthUI.
    /// </summary>
    public class StartLoginPage : ContentPage
    {
        AuthManager authManager;
        AuthManagerUI authUI;

        Button buttonFacebook;
        Button buttonGoogle;
        Button buttonMail;
        /// <summary>
        /// The social button whose login is in progress, or null. It is set on click and cleared
        /// only by OnLoginFailed.
        /// </summary>
        Button runningButton;

        public static void getTitleComponents(out Image appIcon, out Label titleLabel1, out Label titleLabel2)
        {
            // Delegates to MailLoginPage so both login pages build the same icon and title.
            MailLoginPage.getTitleComponents(out appIcon, out titleLabel1, out titleLabel2);
        }

        public StartLoginPage()
        {
            BackgroundColor = StaticResources.appBackgroundColor;
            NavigationPage.SetHasNavigationBar(this, false);
            // An empty back-button title here means the page pushed on top of this one, such as
            // MailLoginPage, shows its back button without a title.
            NavigationPage.SetBackButtonTitle(this, "");

            authManager = new AuthManager(OnLoginSuccess, OnLoginFailed, null, null);

            Image appIconImage;
            Label titleLabel1, titleLabel2;

            getTitleComponents(out appIconImage, out titleLabel1, out titleLabel2);

            buttonFacebook = createLoginButton("Login with Facebook", StaticResources.facebookLoginButtonBackground);
            buttonGoogle = createLoginButton("Login with Google", StaticResources.googleLoginButtonBackground);
            buttonMail = createLoginButton("Login with email", StaticResources.mailButtonBackground);

            StackLayout buttonLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 15,
                Children = {
                    buttonFacebook,
                    buttonGoogle,
                    buttonMail
                }
            };

            StackLayout mainLayout = new StackLayout
            {
                Margin = new Thickness(0, 20, 0, 0),
                Children = {
                    appIconImage,
                    titleLabel1,
                    titleLabel2,
                    buttonLayout
                }
            };

            Image backgroundImage = new Image { Aspect = Aspect.Fill, Source = "PriviTroBackground.png" };

            // Proportional bounds (0,0,1,1) with all flags set make both children fill the whole
            // page. The background image is listed first among the children, so it is drawn
            // beneath the content.
            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);

            AbsoluteLayout.SetLayoutBounds(backgroundImage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(backgroundImage, AbsoluteLayoutFlags.All);

            Content = new AbsoluteLayout
            {
                Children =
                {
                    backgroundImage,
                    mainLayout
                }
            };

            buttonFacebook.Clicked += OnButtonFacebookClicked;
            buttonGoogle.Clicked += OnButtonGoogleClicked;
            buttonMail.Clicked += OnButtonMailClicked;

            // This runs before any SetAuthUI call, so authUI is still null: the Facebook and
            // Google buttons start disabled and only the email button starts enabled.
            updateButtons();
        }

        private Button createLoginButton(string text, Color background)
        {
            return new ResizableButton
            {
                Text = text,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = background,
                BorderWidth = 0,
                BorderRadius = 16,
                HorizontalOptions = LayoutOptions.Fill,
                TextHorizontalAlignment = ButtonTextAlignment.ALIGN_CENTER,
                HeightRequest = 40
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Settings.currentWindow = Settings.AppWindows.LoginWindow;
        }

        public void SetAuthUI(AuthManagerUI ui)
        {
            authUI = ui;
            authManager.setUserInterface(ui);
            // Runs updateButtons again so the social buttons turn on once a sign-in UI that can be
            // displayed is available.
            updateButtons();
        }

        /// <summary>
        /// While a login runs every button is disabled, the running one in its in-progress colour.
        /// The social buttons also stay disabled while no sign-in UI can be shown.
        /// </summary>
        private void updateButtons()
        {
            bool running = runningButton != null;
            bool socialAvailable = authUI != null && authUI.canBeDisplayed();

            buttonFacebook.IsEnabled = !running && socialAvailable;
            buttonGoogle.IsEnabled = !running && socialAvailable;
            buttonMail.IsEnabled = !running;

            // Colour priority is running, then enabled, then disabled. Example: while Google runs,
            // Google gets its in-progress colour, and Facebook and email, both disabled, get their
            // disabled colours.
            buttonFacebook.TextColor = runningButton == buttonFacebook ? StaticResources.facebookLoginButtonInProgressText
                : buttonFacebook.IsEnabled ? StaticResources.facebookLoginButtonText : StaticResources.facebookLoginButtonDisabledText;
            buttonGoogle.TextColor = runningButton == buttonGoogle ? StaticResources.googleLoginButtonInProgressText
                : buttonGoogle.IsEnabled ? StaticResources.googleLoginButtonText : StaticResources.googleLoginButtonDisabledText;
            buttonMail.TextColor = buttonMail.IsEnabled ? StaticResources.mailButtonText : StaticResources.mailButtonDisabledText;
        }

        private void OnButtonFacebookClicked(object sender, EventArgs e)
        {
            // The button is marked running before the login starts, so every button is disabled
            // and no second login can start while this one is pending.
            runningButton = buttonFacebook;
            updateButtons();
            authManager.loginToFacebook();
        }

        private void OnButtonGoogleClicked(object sender, EventArgs e)
        {
            runningButton = buttonGoogle;
            updateButtons();
            authManager.loginToGoogle();
        }

        private void OnButtonMailClicked(object sender, EventArgs e)
        {
            // The email button never sets runningButton. The callback handed to MailLoginPage runs
            // the same path as tapping Facebook here, using this page's authManager and button
            // state.
            Navigation.PushAsync(new MailLoginPage(() => OnButtonFacebookClicked(this, EventArgs.Empty)));
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        // Login callbacks

        private void OnLoginSuccess()
        {
            MasterControllerLoadingPage newMainPage = new MasterControllerLoadingPage();
            // Replacing MainPage drops the whole navigation stack, this page included, so
            // runningButton is not reset on success.
            Application.Current.MainPage = newMainPage;
        }

        private void OnLoginFailed(string reason)
        {
            runningButton = null;
            updateButtons();
        }
    }
}
