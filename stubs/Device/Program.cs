// Stand-in for the phone: boots the app in the Android stand-in and lets a person, or a script on standard
// input, use it one command a line; it prints the screen and what the phone shows as it happens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Gcm.Iid;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace Velbera.Device
{
	public static class Program
	{
		static TextWriter screen;
		static readonly List<string> events = new List<string>();

		public static int Main()
		{
			var server = Environment.GetEnvironmentVariable("VELBERA_SERVER") ?? "http://127.0.0.1:5080";
			var data = Environment.GetEnvironmentVariable("VELBERA_DATA") ?? Path.Combine(Path.GetTempPath(), "velbera-device");
			// The app's storage is $HOME/Documents, the folder .NET gives for SpecialFolder.Personal.
			Environment.SetEnvironmentVariable("HOME", data);
			Directory.CreateDirectory(Path.Combine(data, "Documents"));
			screen = Console.Out;
			// Sends the app's own Console output to app.log, whereas Xamarin on Android writes it
			// to the device log; screen keeps the real console for what the phone shows.
			Console.SetOut(TextWriter.Synchronized(new StreamWriter(Path.Combine(data, "app.log"), true) { AutoFlush = true }));
			Host.Output = line => { lock (events) events.Add(line); Print(line); };

			foreach (var field in new[] { "APILink", "APIDB", "APIRestore", "APIBuyKey", "APIPush" })
			{
				var link = typeof(Global).GetField(field);
				var old = new Uri((string)link.GetValue(null));
				link.SetValue(null, new Uri(new Uri(server), old.PathAndQuery).ToString());
			}

			var app = Assembly.Load("VelberaDroid");
			Host.Start(app, data);
			var launcher = app.GetTypes().First(t => Host.Attribute(t)?.MainLauncher == true);
			Application.Context.StartActivity(new Intent(Application.Context, launcher));
			// The launcher does its start-up work in the background, then opens the first screen.
			for (var until = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < until && (Host.Top == null || Host.Top.GetType() == launcher); )
				Thread.Sleep(50);
			Host.WaitIdle();

			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				var words = line.Trim().Split(' ', 2);
				if (words[0] == "quit")
					break;
				if (words[0].Length == 0)
					continue;
				try
				{
					Command(words[0], words.Length > 1 ? words[1] : string.Empty);
				}
				catch (Exception e)
				{
					Print("error: " + e.Message);
				}
				Host.WaitIdle();
			}
			return 0;
		}

		static void Print(string line)
		{
			lock (screen)
				screen.WriteLine(line);
		}

		static void Command(string name, string args)
		{
			var arg = args.Split(' ');
			switch (name)
			{
				case "screen":
					Host.Run(() => Print(Screen()));
					break;
				case "tap":
					Host.Run(() => Find<View>(arg[0]).PerformClick());
					break;
				case "type":
					Host.Run(() => Find<TextView>(arg[0]).Text = args.Length > arg[0].Length ? args.Substring(arg[0].Length + 1) : string.Empty);
					break;
				case "row":
				case "rowtap":
					Host.Run(() => Row(arg[0], int.Parse(arg[1]), name == "rowtap" ? arg[2] : null));
					break;
				case "menu":
					Host.Run(() => Top.ContentView.Descendants().OfType<NavigationView>().First().SelectItem(Host.ResourceId("Id", arg[0])));
					break;
				case "search":
					Host.Run(() =>
					{
						var item = Top.OptionsMenu?.Items.FirstOrDefault(x => x.ActionView is SearchView);
						if (item == null || !item.IsVisible)
							throw new InvalidOperationException("the search isn't shown");
						((SearchView)item.ActionView).Submit(args);
					});
					break;
				case "dialog":
					Host.Run(() => Dialogs().OfType<AlertDialog>().Last().Click(arg[0] == "positive"));
					break;
				case "date":
					Host.Run(() => Dialogs().OfType<DatePickerDialog>().Last().SetDate(DateTime.Parse(arg[0])));
					break;
				case "home":
					Host.Run(() => Top.OnOptionsItemSelected(new MenuItem(Android.Resource.Id.Home)));
					break;
				case "back":
					Host.Run(() =>
					{
						var dialog = Dialogs().LastOrDefault();
						if (dialog != null)
							dialog.Dismiss();
						else
							Top.OnBackPressed();
					});
					break;
				case "network":
					Host.NetworkOn = arg[0] == "on";
					break;
				case "push":
					string topic;
					lock (Host.Topics)
						topic = Host.Topics.FirstOrDefault();
					if (topic == null)
						throw new InvalidOperationException("no topic is subscribed");
					var message = new Android.OS.Bundle();
					message.PutString("message", args);
					Background(() => Host.FindService<GcmListenerService>("com.google.android.c2dm.intent.RECEIVE").OnMessageReceived(topic, message));
					break;
				case "tokenrefresh":
					Host.DeviceValue("token", InstanceID.NewToken, true);
					Background(() => Host.FindService<InstanceIDListenerService>("com.google.android.gms.iid.InstanceID").OnTokenRefresh());
					break;
				case "notification":
					Notification newest;
					lock (Host.Notifications)
					{
						newest = Host.Notifications.LastOrDefault() ?? throw new InvalidOperationException("no notification");
						Host.Notifications.Remove(newest);
					}
					newest.ContentIntent.Send();
					break;
				case "wait":
					Wait(arg.Length > 1 && double.TryParse(arg.Last(), out var seconds) ? args.Substring(0, args.LastIndexOf(' ')) : args,
						arg.Length > 1 && double.TryParse(arg.Last(), out seconds) ? seconds : 10);
					break;
				default:
					throw new InvalidOperationException("unknown command " + name);
			}
		}

		static Activity Top => Host.Top ?? throw new InvalidOperationException("the app is closed");

		/// <summary>A service runs its callbacks on a worker thread; the command waits for it.</summary>
		static void Background(Action action)
		{
			var thread = new Thread(() =>
			{
				try { action(); }
				catch (Exception e) { Console.WriteLine(e); Print("crash: " + e.Message); }
			});
			thread.Start();
			thread.Join();
		}

		/// <summary>Waits until the screen, or what the phone printed since the last wait, holds the text.</summary>
		static void Wait(string text, double seconds)
		{
			var until = DateTime.UtcNow.AddSeconds(seconds);
			while (true)
			{
				string shown = null;
				Host.Run(() => shown = Screen());
				lock (events)
				{
					var found = shown.Contains(text) || events.Any(x => x.Contains(text));
					if (found || DateTime.UtcNow > until)
					{
						events.Clear();
						if (!found)
							Print("wait: timed out for " + text);
						return;
					}
				}
				Thread.Sleep(100);
			}
		}

		static List<Dialog> Dialogs()
		{
			lock (Host.Dialogs)
				return Host.Dialogs.Where(d => d.Owner == Host.Top).ToList();
		}

		/// <summary>The views a person can reach: the open dialogs' first, then the screen's.</summary>
		static IEnumerable<View> Reachable() =>
			Dialogs().OfType<AlertDialog>().Reverse().Where(d => d.View != null).SelectMany(d => Shown(d.View)).Concat(Shown(Top.ContentView));

		static T Find<T>(string id) where T : View =>
			Reachable().OfType<T>().FirstOrDefault(v => Name(v) == id) ?? throw new InvalidOperationException("no view " + id + " is shown");

		/// <summary>A tap on row n of a list, or on a view inside it; an open dialog's list comes first.</summary>
		static void Row(string id, int n, string child)
		{
			var list = Reachable().FirstOrDefault(v => (v is ListView || v is RecyclerView) && (Name(v) == id || Dialogs().Count > 0 && v is ListView))
				?? throw new InvalidOperationException("no list " + id + " is shown");
			if (list is ListView listView)
				listView.PerformItemClick(n);
			else if (child == null)
				((RecyclerView)list).Holders[n].ItemView.PerformClick();
			else
				((RecyclerView)list).Holders[n].ItemView.FindViewById<View>(Host.ResourceId("Id", child)).PerformClick();
		}

		static string Name(View view) => view.Id != 0 ? Host.ResourceName("Id", view.Id) : view.GetType().Name;

		/// <summary>The shown views: hidden ones are left out, a frame shows its top child, a drawer its content.</summary>
		static IEnumerable<View> Shown(View view)
		{
			if (view == null || view.Visibility != ViewStates.Visible || view is NavigationView)
				yield break;
			yield return view;
			if (!(view is ViewGroup group) || view is ListView || view is RecyclerView)
				yield break;
			var children = Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt).Where(v => v.Visibility == ViewStates.Visible).ToList();
			// Counts only a frame's last visible child as shown, while Android's FrameLayout draws
			// every child with later ones on top, so uncovered parts of earlier children stay
			// visible.
			if (view is FrameLayout || view is DrawerLayout)
				children = view is DrawerLayout ? children.Take(1).ToList() : children.Skip(Math.Max(0, children.Count - 1)).ToList();
			foreach (var child in children)
				foreach (var shown in Shown(child))
					yield return shown;
		}

		static string Text(View view)
		{
			switch (view)
			{
				case CompoundButton check: return (check.Text + (check.Checked ? " [on]" : " [off]")).Trim();
				case EditText edit: return edit.Text.Length > 0 ? edit.Text : edit.Hint != null ? "(" + edit.Hint + ")" : string.Empty;
				case TextView text: return text.Text.Replace("\n", " / ");
				case ImageView image: return image.Bitmap != null ? Path.GetRelativePath(Path.Combine(Host.DataDir, "Documents"), image.Bitmap.Path)
					: view.Id != 0 ? Name(view) : string.Empty;
				case WebView web: return web.Url == null ? string.Empty : (web.Url + " | " + web.PageText()).Trim();
				default: return string.Empty;
			}
		}

		static IEnumerable<string> Lines(View root)
		{
			foreach (var view in Shown(root))
			{
				var rows = view is ListView list ? Enumerable.Range(0, list.ChildCount).Select(list.GetChildAt)
					: view is RecyclerView recycler ? recycler.Holders.Select(h => h.ItemView) : null;
				if (rows != null)
				{
					var i = 0;
					foreach (var row in rows)
						yield return Name(view) + "[" + i++ + "]: " + string.Join(" | ", Shown(row).Select(Text).Where(t => t.Length > 0));
				}
				else if ((view.Id != 0 || view is EditText) && Text(view).Length > 0)
					yield return Name(view) + ": " + Text(view);
			}
		}

		/// <summary>What the phone shows now, as text.</summary>
		static string Screen()
		{
			var top = Host.Top;
			if (top == null)
				return "(the app is closed)";
			var lines = new List<string> { "activity: " + top.GetType().Name + ": " + top.Title };
			lines.AddRange(Lines(top.ContentView));
			var search = top.OptionsMenu?.Items.FirstOrDefault(x => x.ActionView is SearchView && x.IsVisible);
			if (search != null)
				lines.Add("action_search: " + ((SearchView)search.ActionView).Query);
			foreach (var dialog in Dialogs())
			{
				switch (dialog)
				{
					case ProgressDialog progress:
						lines.Add("progress: " + progress.TitleText + ": " + progress.MessageText);
						break;
					case DatePickerDialog picker:
						lines.Add("date picker: " + picker.Date.ToString("yyyy-MM-dd"));
						break;
					case AlertDialog alert:
						lines.Add("dialog: " + alert.TitleText);
						if (alert.MessageText != null)
							lines.Add("  " + alert.MessageText);
						lines.AddRange(Lines(alert.View).Select(l => "  " + l));
						lines.Add("  buttons: " + string.Join(" | ", new[] { alert.Positive.text, alert.Negative.text }.Where(t => t != null)));
						break;
				}
			}
			var drawer = top.ContentView?.Descendants().OfType<DrawerLayout>().FirstOrDefault();
			if (drawer != null && drawer.Open)
				lines.Add("drawer: " + string.Join(" | ", ((NavigationView)drawer.Drawer).Menu.Items.Select(x => Host.ResourceName("Id", x.ItemId) + " " + x.Title)));
			return string.Join(Environment.NewLine, lines);
		}
	}
}
