/*
 * Button subclass that adds a plain, non-bindable TextHorizontalAlignment property.
 */
using Xamarin.Forms;

namespace CalsaBex
{
	public class ResizableButton : Button
	{
        public ResizableButton()
        {
        }

        public ButtonTextAlignment TextHorizontalAlignment { get; set; }
    }
}
