/*
 * RoutingEffect that resolves to the platform effect registered as
 * "CalsaBex.CategoriesShadowEffect".
 */
using Xamarin.Forms;

namespace CalsaBex
{
    public class CategoriesShadowEffect: RoutingEffect
    {
        public CategoriesShadowEffect(): base("CalsaBex.CategoriesShadowEffect")
        {
        }
    }
}
