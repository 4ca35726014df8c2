// Stand-in for the Android system that hosts the app: the UI thread with its queue, the activity stack,
// the app's resources (read from the app assembly), and the device's state (network, push token, output).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Views;

namespace Android.App
{
	public static class Host
	{
		static readonly object gate = new object();
		static readonly List<(DateTime due, long seq, Action action)> queue = new List<(DateTime, long, Action)>();
		static long seq;
		static bool running;
		static int services;
		static Thread uiThread;

		public static Assembly AppAssembly { get; private set; }
		public static string DataDir { get; private set; }
		public static Action<string> Output { get; set; } = Console.WriteLine;
		public static bool NetworkOn { get; set; } = true;
		public static readonly List<Activity> Activities = new List<Activity>();
		public static readonly List<Dialog> Dialogs = new List<Dialog>();
		public static readonly List<Notification> Notifications = new List<Notification>();
		public static readonly HashSet<string> Topics = new HashSet<string>();
		public static readonly List<Android.OS.PowerManager.WakeLock> WakeLocks = new List<Android.OS.PowerManager.WakeLock>();
		public static Activity Top { get { lock (Activities) return Activities.LastOrDefault(); } }

		public static void Start(Assembly app, string dataDir)
		{
			AppAssembly = app;
			DataDir = dataDir;
			uiThread = new Thread(Loop) { IsBackground = true, Name = "main" };
			uiThread.Start();
		}

		public static bool OnUiThread => Thread.CurrentThread == uiThread;

		public static void Post(Action action) => PostDelayed(action, 0);

		public static void PostDelayed(Action action, long delayMillis)
		{
			lock (gate)
			{
				queue.Add((DateTime.UtcNow.AddMilliseconds(delayMillis), seq++, action));
				Monitor.PulseAll(gate);
			}
		}

		static void Loop()
		{
			while (true)
			{
				Action next;
				lock (gate)
				{
					var now = DateTime.UtcNow;
					var due = queue.Where(x => x.due <= now).OrderBy(x => x.seq).FirstOrDefault();
					if (due.action == null)
					{
						var wait = queue.Count == 0 ? 1000 : Math.Max(1, (int)(queue.Min(x => x.due) - now).TotalMilliseconds);
						Monitor.Wait(gate, Math.Min(wait, 1000));
						continue;
					}
					queue.Remove(due);
					running = true;
					next = due.action;
				}
				// An exception from a posted action is caught, printed and reported through
				// Output, and the loop goes on; on Android an uncaught exception on the main
				// thread ends the app's process.
				try { next(); }
				catch (Exception e)
				{
					Console.WriteLine(e);
					Output("crash: " + e.GetType().Name + ": " + e.Message);
				}
				lock (gate) running = false;
			}
		}

		/// <summary>Waits until the UI thread has had nothing due, and no started service has run, for a short while.</summary>
		public static void WaitIdle(int quietMillis = 150)
		{
			var quietSince = DateTime.UtcNow;
			while ((DateTime.UtcNow - quietSince).TotalMilliseconds < quietMillis)
			{
				Thread.Sleep(10);
				lock (gate)
					if (running || services > 0 || queue.Any(x => x.due <= DateTime.UtcNow))
						quietSince = DateTime.UtcNow;
			}
		}

		/// <summary>Runs an action on the UI thread and waits for it; its exception comes back to the caller.</summary>
		public static void Run(Action action)
		{
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
				done.Wait();
			}
			if (error != null)
				throw error;
		}

		internal static void StartActivity(Intent intent)
		{
			if (intent.Action == Intent.ActionView)
			{
				// A view intent starts no activity here: its address goes to Output, where Android
				// would hand it to a browser or another app that handles it.
				Output("browser: " + intent.Data);
				return;
			}
			Post(() => Launch(intent));
		}

		static void Launch(Intent intent)
		{
			var type = intent.Component;
			lock (Activities)
			{
				var existing = Activities.FindIndex(a => a.GetType() == type);
				if (intent.Flags.HasFlag(ActivityFlags.ClearTop) && existing >= 0)
					Activities.RemoveRange(existing, Activities.Count - existing);
				var top = Activities.LastOrDefault();
				if (top != null && Attribute(top.GetType())?.NoHistory == true)
					Activities.Remove(top);
			}
			// Non-public constructors are accepted here, where Android needs a public one without
			// arguments.
			var activity = (Activity)Activator.CreateInstance(type, true);
			activity.Intent = intent;
			activity.Title = Attribute(type)?.Label is string label && label.StartsWith("@string/") ? GetString(label.Substring(8)) : Attribute(type)?.Label;
			lock (Activities) Activities.Add(activity);
			activity.PerformCreate();
		}

		internal static void Finish(Activity activity)
		{
			Activity resumed = null;
			lock (Activities)
			{
				var wasTop = Activities.LastOrDefault() == activity;
				if (!Activities.Remove(activity))
					return;
				if (wasTop)
					resumed = Activities.LastOrDefault();
			}
			lock (Dialogs) Dialogs.RemoveAll(d => d.Owner == activity);
			if (resumed != null)
				Post(resumed.PerformResume);
		}

		public static ActivityAttribute Attribute(Type type) => type.GetCustomAttribute<ActivityAttribute>();

		internal static void StartService(Intent intent)
		{
			var service = (Service)Activator.CreateInstance(intent.Component, true);
			lock (gate) services++;
			// The service's start runs on a pool thread here, while Android calls a started
			// service on the main thread.
			ThreadPool.QueueUserWorkItem(o => { try { service.PerformStart(intent); } finally { lock (gate) services--; } });
		}

		/// <summary>The app's service that listens for the given intent action.</summary>
		public static T FindService<T>(string action) where T : Service
		{
			var type = AppAssembly.GetTypes().FirstOrDefault(t => typeof(T).IsAssignableFrom(t)
				&& t.GetCustomAttribute<ServiceAttribute>() != null
				&& t.GetCustomAttribute<IntentFilterAttribute>()?.Actions.Contains(action) == true);
			return type == null ? null : (T)Activator.CreateInstance(type, true);
		}

		/// <summary>A file of the device's own state in the data folder, made once by create and kept.</summary>
		public static string DeviceValue(string name, Func<string> create, bool renew = false)
		{
			var file = Path.Combine(DataDir, ".device", name);
			lock (gate)
			{
				if (renew || !File.Exists(file))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(file));
					File.WriteAllText(file, create());
				}
				return File.ReadAllText(file);
			}
		}

		#region resources
		static Dictionary<string, Dictionary<string, int>> names;
		static Dictionary<string, string> strings;

		static Dictionary<string, int> Names(string kind)
		{
			if (names == null)
			{
				var resource = AppAssembly.GetTypes().First(t => t.Name == "Resource" && t.IsClass && !t.IsNested);
				names = resource.GetNestedTypes().ToDictionary(t => t.Name, t => t.GetFields()
					.Where(f => f.IsLiteral && f.FieldType == typeof(int)).ToDictionary(f => f.Name, f => (int)f.GetRawConstantValue()));
			}
			return names.TryGetValue(kind, out var found) ? found : new Dictionary<string, int>();
		}

		/// <summary>The name of a resource id of the given kind (Id, Layout, String, Menu...).</summary>
		public static string ResourceName(string kind, int id)
		{
			if (kind == "Id" && id == Android.Resource.Id.Text1) return "text1";
			if (kind == "Id" && id == Android.Resource.Id.Home) return "home";
			var name = Names(kind).FirstOrDefault(x => x.Value == id).Key;
			return name ?? throw new Resources.NotFoundException(kind + " resource 0x" + id.ToString("x8") + " not found");
		}

		/// <summary>Resolves "@+id/x", "@id/x", "@android:id/text1" to the id's value.</summary>
		public static int ResourceId(string kind, string name)
		{
			if (name == "text1") return Android.Resource.Id.Text1;
			if (Names(kind).TryGetValue(name, out var id))
				return id;
			throw new Resources.NotFoundException(kind + " resource " + name + " not found");
		}

		internal static XDocument Xml(string path)
		{
			var stream = AppAssembly.GetManifestResourceStream(path)
				?? throw new Resources.NotFoundException("resource file " + path + " not found");
			using (stream)
				return XDocument.Load(stream);
		}

		public static string GetString(int id) => GetString(ResourceName("String", id));

		internal static string GetString(string name)
		{
			if (strings == null)
				strings = Xml("values/strings.xml").Root.Elements("string")
					.ToDictionary(e => (string)e.Attribute("name"), e => e.Value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n"));
			return strings.TryGetValue(name, out var text) ? text : throw new Resources.NotFoundException("string " + name + " not found");
		}

		/// <summary>An attribute's text, with "@string/x" looked up.</summary>
		internal static string Text(string value) => value != null && value.StartsWith("@string/") ? GetString(value.Substring(8)) : value;
		#endregion
	}
}

namespace Android.Content.Res
{
	public class Resources
	{
		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message) { }
		}
	}

	public class Configuration { }
}
