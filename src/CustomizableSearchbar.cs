/*
 * SearchBar subclass with no added behaviour; it only provides a distinct type.
 */
using Xamarin.Forms;

namespace CalsaBex
{
	public class CustomizableSearchBar : SearchBar
	{
		public CustomizableSearchBar()
		{
		}
	}
}
