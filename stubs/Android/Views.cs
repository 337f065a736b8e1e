// Stand-in for Android.Views, Android.Widget, Android.Graphics and Android.Support.V4.Widget: a
// tree of plain views holding the state the app sets; nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
	public enum SoftInput { AdjustPan = 0x20, AdjustResize = 0x10 }
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	public enum LayerType { None = 0, Software = 1, Hardware = 2 }

	[Flags]
	public enum GravityFlags { Left = 3, Right = 5, Top = 48, CenterVertical = 16, Center = 17, VerticalGravityMask = 0x70 }

	public class View : Java.Lang.Object
	{
		public View(Context context) { Context = context; }

		public Context Context { get; }
		public ViewGroup Parent { get; internal set; }
		public ViewStates Visibility { get; set; }
		public bool HorizontalScrollBarEnabled { get; set; } = true;
		public bool VerticalScrollBarEnabled { get; set; } = true;
		public int Width { get; protected set; }
		public int Height { get; protected set; }
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		public int ScrollX { get; set; }
		public int ScrollY { get; set; }
		public int MinimumWidth { get; private set; }
		public int MinimumHeight { get; private set; }

		public void ScrollTo(int x, int y) { ScrollX = x; ScrollY = y; }
		/// <summary>
		/// Padding is dropped in this stub and never kept, while Android stores the four values on
		/// the view.
		/// </summary>
		public void SetPadding(int left, int top, int right, int bottom) { }
		public void SetMinimumWidth(int width) { MinimumWidth = width; }
		public void SetMinimumHeight(int height) { MinimumHeight = height; }
		/// <summary>
		/// Nothing is ever drawn here, so Invalidate does nothing and OnDraw is never called,
		/// whereas on Android Invalidate schedules a call to OnDraw.
		/// </summary>
		public void Invalidate() { }
		public void SetWillNotDraw(bool willNotDraw) { }
		public void SetLayerType(LayerType type, Android.Graphics.Paint paint) { }
		protected virtual void OnDraw(Android.Graphics.Canvas canvas) { }
		/// <summary>
		/// Both measure specs are ignored, and the measured size is just the minimum size, whereas
		/// Android's measure pass works the size out from the specs.
		/// </summary>
		public void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
			MeasuredWidth = Math.Max(MinimumWidth, 0);
			MeasuredHeight = Math.Max(MinimumHeight, 0);
		}
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }

		public int ChildCount => children.Count;
		public View GetChildAt(int index) { return index >= 0 && index < children.Count ? children[index] : null; }
		public void AddView(View child) { AddView(child, null); }
		/// <summary>
		/// The layout params are ignored and not kept on the child, whereas Android stores them, or
		/// makes default ones when none are given.
		/// </summary>
		public void AddView(View child, LayoutParams layoutParams)
		{
			if (child.Parent != null)
				throw new Java.Lang.IllegalStateException("The specified child already has a parent.");
			children.Add(child);
			child.Parent = this;
		}
		public void RemoveView(View child)
		{
			if (children.Remove(child))
				child.Parent = null;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;
			/// <summary>
			/// The width and height are dropped, whereas Android keeps them in the params' width
			/// and height fields.
			/// </summary>
			public LayoutParams(int width, int height) { }
		}
	}
}

namespace Android.Widget
{
	using Android.Views;

	public enum LayoutRules { CenterHorizontal = 14, CenterVertical = 15 }

	public class TextView : View
	{
		public TextView(Context context) : base(context) { }
		public string Text { get; set; }
		public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Left;
		public Android.Graphics.Typeface Typeface { get; set; }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { Gravity = GravityFlags.Center; }
	}

	public class SearchView : ViewGroup
	{
		public SearchView(Context context) : base(context) { }
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public bool Indeterminate { get; set; }
		public Android.Graphics.Drawables.Drawable IndeterminateDrawable { get; } = new Android.Graphics.Drawables.Drawable();
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public void AddRule(LayoutRules verb) { }
		}
	}

	public class AbsoluteLayout : ViewGroup
	{
		public AbsoluteLayout(Context context) : base(context) { }
	}

}

namespace Android.Support.V4.Widget
{
	using Android.Views;

	/// <summary>Pull-to-refresh: a pull asks CanChildScrollUp, then the listener refreshes.</summary>
	public class SwipeRefreshLayout : ViewGroup
	{
		IOnRefreshListener listener;

		public SwipeRefreshLayout(Context context) : base(context) { }

		public bool Refreshing { get; set; }

		public interface IOnRefreshListener
		{
			void OnRefresh();
		}

		public void SetOnRefreshListener(IOnRefreshListener listener) { this.listener = listener; }

		/// <summary>
		/// This stub always answers false unless a subclass overrides it, whereas the support
		/// library asks the target child whether it can still scroll up.
		/// </summary>
		public virtual bool CanChildScrollUp() { return false; }

		/// <summary>The user's pull: refreshes only when the content is scrolled to its top.</summary>
		public bool Pull()
		{
			if (CanChildScrollUp() || listener == null)
				return false;
			Refreshing = true;
			listener.OnRefresh();
			return true;
		}
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
		public byte R { get; }
		public byte G { get; }
		public byte B { get; }
		public byte A { get; }
		public static Color Transparent => new Color(0, 0, 0, 0);
	}

	public static class PorterDuff
	{
		public enum Mode { Multiply = 13, SrcIn = 5 }
	}

	public class Paint : Java.Lang.Object
	{
		public Color Color { get; set; }
		public void SetShadowLayer(float radius, float dx, float dy, Color shadowColor) { }
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;
		public Rect(int left, int top, int right, int bottom) { Set(left, top, right, bottom); }
		public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
	}

	public class Canvas : Java.Lang.Object
	{
		public int Width { get; set; }
		public int Height { get; set; }
		public void DrawRect(Rect rect, Paint paint) { }
	}

	public class Bitmap : Java.Lang.Object { }

	public class Typeface : Java.Lang.Object
	{
		Typeface(string path) { Path = path; }
		public string Path { get; }

		/// <summary>Fails as Android does when the app's Assets hold no such font.</summary>
		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager assets, string path)
		{
			return new Typeface(assets.PathOf(path));
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public void SetColorFilter(Android.Graphics.Color color, Android.Graphics.PorterDuff.Mode mode) { }
	}
}
