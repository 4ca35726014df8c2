// Stand-in for Android.Content, Android.OS, Android.Runtime and Java.Lang of Mono.Android: contexts, intents,
// bundles, the attributes the system reads, and the handler that posts to the UI thread.
using System;
using System.Collections.Generic;
using Android.App;

namespace Java.Lang
{
	public interface IJavaObject { }

	public class Object : IJavaObject { }

	public interface ICharSequence { }
}

namespace Android.Runtime
{
	public static class Extensions
	{
		public static TResult JavaCast<TResult>(this Java.Lang.IJavaObject instance) where TResult : class => (TResult)instance;
	}
}

namespace Android
{
	/// <summary>Android's own resource ids that the app names.</summary>
	public static class Resource
	{
		public static class Id
		{
			public const int Home = 0x0102002c;
			public const int Text1 = 0x01020014;
		}

		public static class Layout
		{
			public const int SimpleListItem1 = 0x01090003;
		}
	}
}

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags { ClearTop = 0x4000000 }

	public class ContentResolver { }

	public class DialogClickEventArgs : EventArgs { }

	public abstract class Context : Java.Lang.Object
	{
		public const string InputMethodService = "input_method";
		public const string NotificationService = "notification";
		public const string PowerService = "power";
		public const string ConnectivityService = "connectivity";
		public const string WindowService = "window";

		public ContentResolver ContentResolver { get; } = new ContentResolver();

		public string GetString(int resId) => Host.GetString(resId);

		public virtual void StartActivity(Intent intent) => Host.StartActivity(intent);

		public ComponentName StartService(Intent service)
		{
			Host.StartService(service);
			// Always gives null here; Android gives the started service's ComponentName, and null
			// only when no such service exists.
			return null;
		}

		public Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case ConnectivityService: return new Net.ConnectivityManager();
				case PowerService: return new OS.PowerManager();
				case InputMethodService: return new Views.InputMethods.InputMethodManager();
				case NotificationService: return new NotificationManager();
				case WindowService: return new Views.WindowManager();
				default: return null;
			}
		}
	}

	public class ContextWrapper : Context { }

	public class ComponentName { }

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		readonly Dictionary<string, object> extras = new Dictionary<string, object>();

		public Intent(Context packageContext, Type type) { Component = type; }

		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

		public Type Component { get; }
		public string Action { get; }
		public Android.Net.Uri Data { get; }
		public ActivityFlags Flags { get; private set; }

		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

		public Intent PutExtra(string name, bool value) { extras[name] = value; return this; }

		public Intent PutExtra(string name, string value) { extras[name] = value; return this; }

		/// <summary>As Android's: an extra put as another type reads as null.</summary>
		public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value as string : null;

		public bool GetBooleanExtra(string name, bool defaultValue) => extras.TryGetValue(name, out var value) && value is bool b ? b : defaultValue;
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }
}

namespace Android.OS
{
	public enum BuildVersionCodes { Kitkat = 19, Lollipop = 21, M = 23 }

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>
			/// Always reports M (23), whatever machine runs the code.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.M;
		}
	}

	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, string> values = new Dictionary<string, string>();

		public void PutString(string key, string value) => values[key] = value;

		public string GetString(string key) => values.TryGetValue(key, out var value) ? value : null;
	}

	public interface IBinder { }

	public class Handler
	{
		public bool PostDelayed(Action action, long delayMillis)
		{
			Host.PostDelayed(action, delayMillis);
			return true;
		}
	}

	public enum WakeLockFlags { Full = 26 }

	public class PowerManager : Java.Lang.Object
	{
		/// <summary>
		/// The level, flags and tag are ignored here, so every lock behaves alike.
		/// </summary>
		public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

		public class WakeLock : Java.Lang.Object
		{
			public bool IsHeld { get; private set; }
			public void Acquire() { IsHeld = true; lock (Host.WakeLocks) Host.WakeLocks.Add(this); }
			/// <summary>
			/// IsHeld turns false at the first Release however many Acquire calls came before, and
			/// releasing a lock that isn't held passes quietly, unlike Android's wake locks, which
			/// count references by default and throw when released too often.
			/// </summary>
			public void Release() { IsHeld = false; lock (Host.WakeLocks) Host.WakeLocks.Remove(this); }
		}
	}
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public bool Exported { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
	}
}
