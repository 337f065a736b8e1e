/*
 * RoutingEffect that resolves to the platform effect registered as "CalsaBex.MenuShadowEffect".
 */
using Xamarin.Forms;

namespace CalsaBex
{
	public class MenuShadowEffect: RoutingEffect
	{
		public MenuShadowEffect(): base("CalsaBex.MenuShadowEffect")
		{
		}
	}
}
