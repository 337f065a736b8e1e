using System;
using System.Linq;
using Xamarin.Forms;

namespace CalsaBex
{
    public class MailLoginPage : ContentPage
    {
        Action buttonAlternativeClickedAction;

        AuthManager authManager;
        ActivityIndicator loginActivityIndicator;

        Button buttonNative;

        Entry emailEntry;
        Entry passwordEntry;

        internal static void getTitleComponents(out Image appIcon, out Label titleLabel1, out Label titleLabel2)
        {
            appIcon = new Image
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromFile("LogoPriviTro.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,

                WidthRequest = 90,
                HeightRequest = 90,
                MinimumHeightRequest = 0,

                Margin = new Thickness(0, 40, 0, 0)
            };

            titleLabel1 = new Label
            {
                Text = "Welcome to",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) + Device.GetNamedSize(NamedSize.Medium, typeof(Label)),

                TextColor = StaticResources.appTextColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,

                Margin = new Thickness(0, 10, 0, 0)
            };

            titleLabel2 = new Label
            {
                Text = "PriviTro",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) + Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,

                TextColor = StaticResources.appTextColor,

                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
        }

        public MailLoginPage(Action buttonAlternativeClickedAction)
        {
            this.buttonAlternativeClickedAction = buttonAlternativeClickedAction;

            BackgroundColor = StaticResources.appBackgroundColor;
            NavigationPage.SetBackButtonTitle(this, "");

            authManager = new AuthManager(OnLoginSuccess, OnLoginFailed, null, null);

            NavigationPage.SetHasNavigationBar(this, false);

            Image appIconImage;
            Label titleLabel1, titleLabel2;

            getTitleComponents(out appIconImage, out titleLabel1, out titleLabel2);

            Label labelEmail = new Label
            {
                Text = "Login",
                TextColor = StaticResources.appTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) * 0.75,

                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(3, 0, 0, -15)
            };

            emailEntry = new UnderlinedEntry
            {
                Text = "",
                Placeholder = "Email address",
                TextColor = StaticResources.appTextColor,
#if __IOS__
                UnderlineColor = StaticResources.appTextColor,
#endif
#if __ANDROID__
                UnderlineColor = StaticResources.appTextColor,
#endif
                IsPassword = false,

                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 0, 0, 0)
            };

            Label labelPassword = new Label
            {
                Text = "Password",
                TextColor = StaticResources.appTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) * 0.75,

                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(3, 0, 0, -15)
            };

            passwordEntry = new UnderlinedEntry
            {
                Text = "",
                Placeholder = "Password",
                TextColor = StaticResources.appTextColor,
#if __IOS__
                UnderlineColor = StaticResources.appTextColor,
#endif
#if __ANDROID__
                UnderlineColor = StaticResources.appTextColor,
#endif
                IsPassword = true,

                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 0, 0, 0)
            };

            Button buttonForgot = new ResizableButton
            {
                Text = "forgot password?",
                TextColor = StaticResources.appTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) * 0.75,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                BorderWidth = 0,
                BorderRadius = 0,
#if __IOS__
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 3, 0),
#endif
#if __ANDROID__
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, -15, 3, 0),
#endif
                TextHorizontalAlignment = ButtonTextAlignment.ALIGN_RIGHT,
                HeightRequest = 20,
            };

            buttonNative = new ResizableButton
            {
                Text = "SIGN IN",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = StaticResources.mailButtonText,
                BackgroundColor = StaticResources.mailButtonBackground,
                BorderColor = Xamarin.Forms.Color.FromHex("#2e3192"),
                BorderWidth = 0,
                BorderRadius = 16,

#if __IOS__
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, -35, 0, 0),
#endif
#if __ANDROID__
                Margin = new Thickness(0, 0, 0, 0),
#endif

                TextHorizontalAlignment = ButtonTextAlignment.ALIGN_CENTER,
                HeightRequest = 32
            };

            loginActivityIndicator = new ActivityIndicator
            {
                InputTransparent = true,
                IsVisible = false,
            };

            AbsoluteLayout.SetLayoutBounds(buttonNative, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(buttonNative, AbsoluteLayoutFlags.All);

            AbsoluteLayout.SetLayoutBounds(loginActivityIndicator, new Rectangle(0.9, 0.5, 0.15, 0.9));
            AbsoluteLayout.SetLayoutFlags(loginActivityIndicator, AbsoluteLayoutFlags.All);                 

            AbsoluteLayout absoluteLoginLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 35, 0, 0),
                Children = {
                    buttonNative,
                    loginActivityIndicator
                },
                HeightRequest = 32
            };

            Button buttonOrUseFacebook = new ResizableButton
            {
                Text = "or use your Facebook account",
                TextColor = StaticResources.appTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) * 0.75,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                BorderWidth = 0,
                BorderRadius = 0,
#if __IOS__
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, Device.GetNamedSize(NamedSize.Medium, typeof(Label)), 0, 0),
#endif
#if __ANDROID__
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 0),
#endif
                TextHorizontalAlignment = ButtonTextAlignment.ALIGN_CENTER,
                HeightRequest = 20
            };            

            StackLayout formLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),

                HorizontalOptions = LayoutOptions.FillAndExpand,
#if __IOS__
                VerticalOptions = LayoutOptions.StartAndExpand,
#endif
#if __ANDROID__
                VerticalOptions = LayoutOptions.CenterAndExpand,
#endif

                Children = {
                    labelEmail,
                    emailEntry,
                    labelPassword,
                    passwordEntry,
                    buttonForgot,
                    absoluteLoginLayout,
                    buttonOrUseFacebook,
                }
            };

            StackLayout masterLayoutInner = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    appIconImage,
                    titleLabel1,
                    titleLabel2,
                    formLayout
                }
            }; 

            ScrollView masterLayoutScroll = new ScrollView
            {
                Content = masterLayoutInner
            };

            StackLayout masterLayout = new StackLayout
            {
                Margin = new Thickness(0, 20, 0, 0),
                Children = { masterLayoutScroll }
            };

            Image backgroundImage = new Image { Aspect = Aspect.Fill, Source = "PriviTroBackground.png" };

            AbsoluteLayout.SetLayoutBounds(masterLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(masterLayout, AbsoluteLayoutFlags.All);

            AbsoluteLayout.SetLayoutBounds(backgroundImage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(backgroundImage, AbsoluteLayoutFlags.All);

            AbsoluteLayout absoluteLayout = new AbsoluteLayout
            {
                Children =
                {
                    backgroundImage,
                    masterLayout
                }
            };

            buttonForgot.Clicked += OnButtonForgotClicked;
            buttonNative.Clicked += OnButtonNativeClicked;
            buttonOrUseFacebook.Clicked += OnButtonAlternativeClicked;

            this.Content = absoluteLayout;
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            authManager.cancelNativeLogin();
        }

        private void showLoginIndicator()
        {
            loginActivityIndicator.IsVisible = true;
            loginActivityIndicator.IsRunning = true;
        }

        private void hideLoginIndicator()
        {
            loginActivityIndicator.IsVisible = false;
            loginActivityIndicator.IsRunning = false;
        }

        private void OnButtonForgotClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SimpleWebviewPage(Settings.ForgottenPasswordLink));
        }

        private void OnButtonNativeClicked(object sender, EventArgs e)
        {
            buttonNative.IsEnabled = false;
            showLoginIndicator();

            Settings.loginPasswd = passwordEntry.Text;
            authManager.loginToPrivitroNative(emailEntry.Text, passwordEntry.Text);
        }


        private void OnButtonAlternativeClicked(object sender, EventArgs e)
        {
            if (buttonAlternativeClickedAction != null)
            {
                buttonAlternativeClickedAction();
            }
            Navigation.PopAsync();
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        // Login callbacks

        private void OnLoginSuccess()
        {
            Settings.isLoggedIn = true;

            MasterControllerLoadingPage newMainPage = new MasterControllerLoadingPage();
            Application.Current.MainPage = newMainPage;
        }

        private void OnLoginFailed(string reason)
        {
            emailEntry.Text = "";
            emailEntry.Placeholder = reason;

            passwordEntry.Text = "";
            passwordEntry.Placeholder = reason;

            hideLoginIndicator();
            buttonNative.IsEnabled = true;
        }
    }
}
