/*
 * Extends Entry with an UnderlineColor stored through Xamarin.Forms' bindable property system, so
 * it supports binding and styles.
 */
using Xamarin.Forms;

namespace CalsaBex {
	public class UnderlinedEntry: Entry {
		
		public Color UnderlineColor {
			get { return (Color)GetValue(UnderlineColorProperty); }
			set { SetValue(UnderlineColorProperty, value); }
		}
		
		/// <summary>
		/// The default is default(Color).
		/// </summary>
		public static readonly BindableProperty UnderlineColorProperty = BindableProperty.Create(
			propertyName: "UnderlineColor", 
			returnType: typeof(Color), 
			declaringType: typeof(UnderlinedEntry), 
			defaultValue: default(Color));
	}
}
