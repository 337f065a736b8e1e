/*
 * Shows a pull-to-refresh layout on Android by hosting the native view of its Content inside a
 * SwipeRefreshLayout. SetElement links the two sides: an Android refresh gesture calls the
 * element's OnRefresh, and the element is handed OnRefreshed so it can stop the spinner. Changes
 * to Content swap the hosted child renderer. CanChildScrollUp decides whether a downward swipe
 * scrolls the content or starts a refresh.
 */
using Android.Content;
using Android.Views;
using Android.Support.V4.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System;

[assembly: ExportRenderer(typeof(CalsaBex.SwipeToRefreshLayout), typeof(CalsaBex.Droid.SwipeToRefreshLayoutRenderer))]

namespace CalsaBex.Droid
{
    public class SwipeToRefreshLayoutRenderer : SwipeRefreshLayout, SwipeRefreshLayout.IOnRefreshListener, IVisualElementRenderer, IRegisterable
    {
        public VisualElement Element { get; private set; }
        public VisualElementTracker Tracker { get; private set; }
        public ViewGroup ViewGroup { get; private set; }

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        /// <summary>
        /// The method that you call to execute an animation when user uses pull to refresh.
        /// </summary>
        Action OnRefreshAction;
        IVisualElementRenderer contentRenderer;

        public SwipeToRefreshLayoutRenderer() : base(Forms.Context)
        {
            // The renderer is itself the native view, so the platform adds this instance directly.
            ViewGroup = this;
        }

        public void SetElement(VisualElement element)
        {
            // A null Element means this is the first call, so the tracker and refresh listener are
            // created only once.
            bool performInitialSetup = false;
            if (Element != null)
            {
                // Detach from the previous element so changes to its Content no longer rebuild
                // this view.
                Element.PropertyChanged -= OnElementPropertyChanged;
            }
            else
            {
                OnRefreshAction = null;
                performInitialSetup = true;
            }

            VisualElement oldElement = Element;
            Element = element;

            if (Element != null)
            {
                // Builds the child view for the new element's content before subscribing to its
                // later changes.
                OnContentChanged();

                var pullToRefreshLayout = (SwipeToRefreshLayout)Element;
                Element.PropertyChanged += OnElementPropertyChanged;
                OnRefreshAction = pullToRefreshLayout.OnRefresh;
                // Gives the element a way to clear the spinner once its refresh work finishes.
                pullToRefreshLayout.SetOnRefreshedAction(OnRefreshed);
            }

            if (performInitialSetup)
            {
                Tracker = new VisualElementTracker(this);
                SetOnRefreshListener(this);
            }

            if (ElementChanged != null)
            {
                ElementChanged(this, new VisualElementChangedEventArgs(oldElement, Element));
            }
        }

        /// <summary>
        /// Listen for property change events.
        /// </summary>
        protected void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a Content change rebuilds the hosted child; other properties are ignored here.
            if (e.PropertyName == "Content")
            {
                OnContentChanged();
            }
        }

        BindableProperty rendererProperty;

        /// <summary>
        /// Listen for content change events.
        /// </summary>
        void OnContentChanged()
        {
            var pullToRefreshLayout = (SwipeToRefreshLayout)Element;

            if (contentRenderer != null)
            {
                // The old child view is removed before the null check, so clearing Content leaves
                // the layout empty.
                RemoveView(contentRenderer.ViewGroup);
            }

            if (pullToRefreshLayout == null || pullToRefreshLayout.Content == null)
            {
                return;
            }

            contentRenderer = Platform.CreateRenderer(pullToRefreshLayout.Content);
            // The reflected property is cached in this instance, so the lookup runs once per
            // renderer.
            if (rendererProperty == null)
            {
                // You can't get the BindableProperty instance unless you use reflection in this case
                Type t = Type.GetType("Xamarin.Forms.Platform.Android.Platform, Xamarin.Forms.Platform.Android");
                var field = t.GetField("RendererProperty", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                rendererProperty = (BindableProperty)field.GetValue(null);
            }
            // Attaches the new renderer to the content element through that property before its
            // view is added as a child.
            pullToRefreshLayout.Content.SetValue(rendererProperty, contentRenderer);

            AddView(contentRenderer.ViewGroup);
        }

        public SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            // This expects contentRenderer to be set; the child is measured with the given
            // constraints and its measured size is reported.
            contentRenderer.ViewGroup.Measure(widthConstraint, heightConstraint);
            return new SizeRequest(new Size(contentRenderer.ViewGroup.MeasuredWidth, contentRenderer.ViewGroup.MeasuredHeight));
        }

        public void UpdateLayout()
        {
            if (Tracker != null)
            {
                Tracker.UpdateLayout();
            }
        }

        /// <summary>
        /// A false result lets the swipe start a refresh. For example, a WebView scrolled to 120
        /// returns true, so the swipe scrolls it, while at 0 it returns false. Any other first
        /// child always returns false.
        /// </summary>
        public override bool CanChildScrollUp()
        {
            // There are cases when the content is not changed yet
            if (contentRenderer == null || contentRenderer.ViewGroup.ChildCount == 0)
            {
                return base.CanChildScrollUp();
            }

            var firstChild = contentRenderer.ViewGroup.GetChildAt(0);
            if (firstChild.GetType() == typeof(Android.Webkit.WebView))
            {

                return ((Android.Webkit.WebView)firstChild).ScrollY > 0;
            }

            return false;
        }

        /// <summary>
        /// OnRefreshListener callback to handle refresh event.
        /// </summary>
        public void OnRefresh()
        {
            // OnRefreshAction is the element's OnRefresh, assigned in SetElement.
            if (OnRefreshAction != null)
            {
                OnRefreshAction();
            }
        }

        /// <summary>
        /// Set refreshing to false for a view.
        /// </summary>
        void OnRefreshed()
        {
            // Hides the spinner; it is reached through the callback the element received in
            // SetElement.
            if (Refreshing)
            {
                Refreshing = false;
            }
        }
    }
}
