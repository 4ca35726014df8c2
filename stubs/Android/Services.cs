// Stand-in for the device's services in Mono.Android (network, pictures, log, secure settings), for
// Google Play Services GCM (tokens, topics, listener services), for Java.Util.Zip and for Xamarin.Insights.
using System;
using System.IO;
using System.IO.Compression;
using Android.App;
using Android.Content;

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		string text;

		public static Uri Parse(string uriString) => new Uri { text = uriString };

		public override string ToString() => text;
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected => true;
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		/// <summary>Null while the device's network is off.</summary>
		public NetworkInfo ActiveNetworkInfo => Host.NetworkOn ? new NetworkInfo() : null;
	}
}

namespace Android.Graphics
{
	public class Bitmap : Java.Lang.Object
	{
		public string Path { get; internal set; }
	}

	public static class BitmapFactory
	{
		/// <summary>Null for a missing or empty file, as for one that doesn't decode.</summary>
		public static Bitmap DecodeFile(string pathName) =>
			File.Exists(pathName) && new FileInfo(pathName).Length > 0 ? new Bitmap { Path = pathName } : null;
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;
	}
}

namespace Android.Util
{
	public static class Log
	{
		public static int Debug(string tag, string msg) => Write("D", tag, msg);
		public static int Info(string tag, string msg) => Write("I", tag, msg);

		static int Write(string level, string tag, string msg)
		{
			Console.WriteLine(level + "/" + tag + ": " + msg);
			return 0;
		}
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";

			/// <summary>The device's id is made once per data folder and kept.</summary>
			public static string GetString(ContentResolver resolver, string name) =>
				name == AndroidId ? Host.DeviceValue(name, () => Guid.NewGuid().ToString("N").Substring(0, 16)) : null;
		}
	}
}

namespace Android.Gms.Common
{
	public static class ConnectionResult
	{
		public const int Success = 0;
	}

	public class GoogleApiAvailability
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

		public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

		public bool IsUserResolvableError(int errorCode) => false;

		public string GetErrorString(int errorCode) => "error " + errorCode;
	}

	public static class GooglePlayServicesUtil
	{
		public static Dialog GetErrorDialog(int errorCode, Activity activity, int requestCode) => new Dialog(activity);
	}
}

namespace Android.Gms.Gcm
{
	public static class GoogleCloudMessaging
	{
		public const string InstanceIdScope = "GCM";
	}

	public class GcmPubSub
	{
		public static GcmPubSub GetInstance(Context context) => new GcmPubSub();

		public void Subscribe(string registrationToken, string topic, Android.OS.Bundle extras)
		{
			lock (Host.Topics) Host.Topics.Add(topic);
		}
	}

	/// <summary>The app's receiver of pushed messages; the device calls it for a message to a kept topic.</summary>
	public class GcmListenerService : Service
	{
		public virtual void OnMessageReceived(string from, Android.OS.Bundle data) { }
	}
}

namespace Android.Gms.Gcm.Iid
{
	public class InstanceID
	{
		public static InstanceID GetInstance(Context context) => new InstanceID();

		/// <summary>The device's token, made once and kept until the device refreshes it.</summary>
		public string GetToken(string authorizedEntity, string scope, Android.OS.Bundle options) => Host.DeviceValue("token", NewToken);

		public static string NewToken() => "tok-" + Guid.NewGuid().ToString("N");
	}

	public class InstanceIDListenerService : Service
	{
		public virtual void OnTokenRefresh() { }
	}
}

namespace Java.Util.Zip
{
	public class ZipEntry
	{
		public string Name { get; internal set; }
	}

	/// <summary>Reads the entries of a zip stream one after another, through System.IO.Compression.</summary>
	public class ZipInputStream : IDisposable
	{
		readonly ZipArchive archive;
		int index;
		Stream current;

		public ZipInputStream(Stream input) { archive = new ZipArchive(input, ZipArchiveMode.Read); }

		public ZipEntry NextEntry
		{
			get
			{
				current?.Dispose();
				current = null;
				if (index >= archive.Entries.Count)
					return null;
				var entry = archive.Entries[index++];
				current = entry.Open();
				return new ZipEntry { Name = entry.FullName };
			}
		}

		public int Read(byte[] buffer, int offset, int length) => current?.Read(buffer, offset, length) ?? -1;

		public void Dispose()
		{
			current?.Dispose();
			archive.Dispose();
		}
	}
}

namespace Xamarin
{
	/// <summary>A crash-report service, not rebuilt: it only notes that the app started it.</summary>
	public static class Insights
	{
		public static void Initialize(string apiKey, Context appContext) => Console.WriteLine("[Insights] initialized");
	}
}
