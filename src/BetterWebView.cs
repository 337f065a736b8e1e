/*
 * Extends WebView with a bindable SourceUrl string, a replaceable refresh callback, and two
 * events: LoadingFinished and LoginRequested. Calling onLoadingFinished or onLoginRequested queues
 * the matching event on the main thread with Device.BeginInvokeOnMainThread, so handlers run on
 * the UI thread whichever thread reports. refresh does nothing until setRefreshAction has supplied
 * a callback. loadURL navigates by replacing Source.
 */
using System;
using Xamarin.Forms;

namespace CalsaBex
{
    /// <summary>
    /// Carries the URL and success flag that LoadingFinished hands to its handlers.
    /// </summary>
    public class UrlEventArgs: EventArgs
    {
        public readonly string url;
        public readonly bool success;

        public UrlEventArgs(string url, bool success)
        {
            this.url = url;
            this.success = success;
        }
    }

    public class BetterWebView: WebView
	{
        public static readonly BindableProperty SourceUrlProperty =
                   BindableProperty.Create(propertyName: "SourceUrl",
                                           returnType: typeof(string),
                                           declaringType: typeof(BetterWebView),
                                           defaultValue: default(String));

        public string SourceUrl
        {
            get { return (string)GetValue(SourceUrlProperty); }
            set
            {
                SetValue(SourceUrlProperty, value);
                // Raises PropertyChanged explicitly, so listeners are told even when the new value
                // equals the current one.
                OnPropertyChanged(SourceUrlProperty.PropertyName);
            }
        }

        public event EventHandler<UrlEventArgs> LoadingFinished;
        public event EventHandler<EventArgs> LoginRequested;

        /// <summary>
        /// Stays null until setRefreshAction is called; refresh then has nothing to run.
        /// </summary>
        private Action refreshAction;

        public void setRefreshAction(Action refreshAction)
        {
            this.refreshAction = refreshAction;
        }

        public void refresh()
        {
            if (refreshAction != null)
                refreshAction();
        }
        
		public void onLoadingFinished(string url, bool success)
        {
            Device.BeginInvokeOnMainThread(delegate ()
            {
                 // The null check runs inside the queued delegate, so it sees the handlers
                 // attached at that moment, not at the time of the call.
                 if (LoadingFinished != null)
                    LoadingFinished(this, new UrlEventArgs(url, success));
            });
        }
        
        public void onLoginRequested()
        {
            Device.BeginInvokeOnMainThread(delegate ()
            {
                if (LoginRequested != null)
                    LoginRequested(this, new EventArgs());
            });
        }

        public void loadURL(string url)
        {
            UrlWebViewSource webSource = new UrlWebViewSource();
            webSource.Url = url;
            // Each call builds a new source object that replaces any previous one; SourceUrl is
            // left unchanged.
            Source = webSource;
        }

        public BetterWebView()
		{
		}
	}
}
