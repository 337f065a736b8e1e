/*
 * A Xamarin.Forms content view whose requested and minimum size are both 320 by 50 units.
 */
using Xamarin.Forms;

namespace CalsaBex
{
    public class AdMobView : ContentView
    {
        public AdMobView()
        {
            this.WidthRequest = 320;
            this.HeightRequest = 50;
            this.MinimumWidthRequest = 320;
            this.MinimumHeightRequest = 50;
        }
    }
}
