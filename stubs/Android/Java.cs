// Stand-in for the Java runtime types of Mono.Android (Java.Lang, Java.IO, Java.Interop, Org.Json,
// Android.Runtime, Android.Annotation, Android.Util): plain .NET objects, members the app calls only.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		/// <summary>
		/// Dispose does nothing in this stub; in Mono.Android it releases the object's Java peer.
		/// </summary>
		public void Dispose() { }
	}

	public sealed class String : Object
	{
		readonly string value;
		public String(string value) { this.value = value; }
		public override string ToString() { return value; }
	}

	public class IllegalStateException : Exception
	{
		public IllegalStateException(string message) : base(message) { }
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
		public string AbsolutePath { get; }
	}
}

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ExportAttribute : Attribute { }
}

namespace Org.Json
{
	/// <summary>A JSON object of string fields, as Facebook's Graph answer gives it.</summary>
	public class JSONObject : Java.Lang.Object
	{
		readonly Dictionary<string, string> fields;
		public JSONObject(IDictionary<string, string> fields) { this.fields = new Dictionary<string, string>(fields); }
		public bool Has(string name) { return fields.ContainsKey(name); }
		public string GetString(string name)
		{
			if (!fields.TryGetValue(name, out var value))
				throw new KeyNotFoundException("No value for " + name);
			return value;
		}
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Annotation
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class TargetApiAttribute : Attribute
	{
		public int Value { get; set; }
	}
}

namespace Android.Util
{
	public static class Log
	{
		public static int Debug(string tag, string msg) { Console.WriteLine(tag + ": " + msg); return 0; }
	}
}

namespace Android.Support.V4.Content
{
	public static class ContextCompat
	{
		/// <summary>
		/// This ignores the id and always gives transparent, unlike the library, which looks up the
		/// color resource in the context's theme.
		/// </summary>
		public static Android.Graphics.Color GetColor(Android.Content.Context context, int id) { return Android.Graphics.Color.Transparent; }
	}
}

namespace Android
{
	/// <summary>The framework's own resource ids.</summary>
	public static class Resource
	{
		public static class Color
		{
			public const int Transparent = 0x0106000d;
		}
	}
}
