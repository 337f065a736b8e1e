/*
 * A clipping content view whose OnRefresh raises OnRefreshAction and, when autoReset is on, runs
 * the single registered refreshed action after resetDelayMillis, 50 by default.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace CalsaBex
{
	public class SwipeToRefreshLayout : ContentView
	{
		public int resetDelayMillis;
		public bool autoReset;

		public event EventHandler OnRefreshAction;
	

		private Action OnRefreshedAction;

		public SwipeToRefreshLayout ()
		{
			this.IsClippedToBounds = true;
			resetDelayMillis = 50;
			autoReset = true;
		}

		public void OnRefresh()
		{
			if (OnRefreshAction != null) {
				OnRefreshAction (this, new EventArgs ());
			}

			if (autoReset) {
				ResetRefreshingWithDelay ();
			}
		}
			
		private async void ResetRefreshingWithDelay()
		{
			await Task.Delay (resetDelayMillis);
			OnRefreshed ();
		}


		public void SetOnRefreshedAction(Action OnRefreshedAction)
		{
			this.OnRefreshedAction = OnRefreshedAction;
		}


		/// <summary>
		/// With autoReset off, only an explicit call runs the registered action; setting a new
		/// action replaces the old one.
		/// </summary>
		public void OnRefreshed()
		{
			if (OnRefreshedAction != null) {
				OnRefreshedAction ();
			}
		}


	}
}
