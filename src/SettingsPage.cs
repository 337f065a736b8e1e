/*
 * Declares a settings page whose constructor adds no content to it.
 */
using Xamarin.Forms;

using Newtonsoft.Json;

namespace CalsaBex
{
    internal class SettingsPage : ContentPage
    {
        public SettingsPage ()
        {
        }
    }
}
