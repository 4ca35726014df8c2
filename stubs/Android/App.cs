// Stand-in for Android.App of Mono.Android: activities and their lifecycle, fragments and their manager,
// dialogs, notifications and services, all run by the Host.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public class Application : ContextWrapper
	{
		public static Context Context { get; } = new Application();
	}

	public class Activity : ContextWrapper
	{
		public Intent Intent { get; set; }
		public string Title { get; set; }
		public View ContentView { get; private set; }
		public IMenu OptionsMenu { get; private set; }
		public FragmentManager FragmentManager { get; }
		public Window Window { get; } = new Window();
		public LayoutInflater LayoutInflater { get; }
		public MenuInflater MenuInflater { get; } = new MenuInflater();
		/// <summary>
		/// Always null in this stub; Android returns the view that has focus in the window.
		/// </summary>
		public View CurrentFocus => null;
		public bool IsFinishing { get; private set; }

		public Activity()
		{
			FragmentManager = new FragmentManager(this);
			LayoutInflater = new LayoutInflater(this);
		}

		internal void PerformCreate()
		{
			OnCreate(null);
			FragmentManager.ExecutePending();
			OnPostCreate(null);
			PerformResume();
			var menu = new Menu();
			if (OnCreateOptionsMenu(menu))
				OptionsMenu = menu;
		}

		internal void PerformResume()
		{
			OnResume();
			foreach (var fragment in FragmentManager.Added.ToList())
				fragment.OnResume();
		}

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnPostCreate(Bundle savedInstanceState) { }
		protected virtual void OnResume() { }
		protected virtual void OnSaveInstanceState(Bundle outState) { }
		public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		/// <summary>As on a phone: back pops the fragment back stack first, and finishes the activity when it is empty.</summary>
		public virtual void OnBackPressed()
		{
			if (FragmentManager.BackStackEntryCount > 0)
				FragmentManager.PopBackStack();
			else
				Finish();
		}

		public void SetContentView(int layoutResID) => ContentView = LayoutInflater.Inflate(layoutResID, null);

		public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

		public void RunOnUiThread(Action action) => Host.Post(action);

		public void Finish()
		{
			IsFinishing = true;
			Host.Finish(this);
		}
	}

	public class Fragment : Java.Lang.Object
	{
		public Activity Activity { get; internal set; }
		public FragmentManager FragmentManager => Activity?.FragmentManager;
		public View View { get; internal set; }
		public bool RetainInstance { get; set; }
		public bool IsAdded { get; internal set; }
		public bool IsVisible => IsAdded && View != null;

		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnResume() { }

		public string GetString(int resId) => Host.GetString(resId);

		public void StartActivity(Intent intent) => Activity.StartActivity(intent);
	}

	public class DialogFragment : Fragment
	{
		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => null;

		public void Show(FragmentManager manager, string tag)
		{
			Activity = manager.Activity;
			OnCreateDialog(null).Show();
		}
	}

	[Flags]
	public enum PopBackStackFlags { None = 0, Inclusive = 1 }

	public enum FragmentTransit { FragmentFade = 4099 }

	/// <summary>Fragments added to containers, with a back stack; transactions and pops run on the UI thread.</summary>
	public class FragmentManager : Java.Lang.Object
	{
		readonly List<Action> pending = new List<Action>();
		readonly List<List<(int container, Fragment fragment)>> backStack = new List<List<(int, Fragment)>>();
		internal readonly List<Fragment> Added = new List<Fragment>();
		readonly Dictionary<Fragment, int> containers = new Dictionary<Fragment, int>();

		internal FragmentManager(Activity activity) { Activity = activity; }

		internal Activity Activity { get; }

		public event EventHandler BackStackChanged;

		public int BackStackEntryCount => backStack.Count;

		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

		public Fragment FindFragmentById(int id) => Added.LastOrDefault(f => containers[f] == id);

		public void PopBackStack() => Enqueue(() => Pop(1));

		/// <summary>
		/// This stub ignores the name and flags and pops every entry; Android pops back to the
		/// entry with that name, and removes that entry too only when Inclusive is set.
		/// </summary>
		public void PopBackStack(string name, PopBackStackFlags flags) => Enqueue(() => Pop(backStack.Count));

		internal void Enqueue(Action action)
		{
			lock (pending) pending.Add(action);
			Host.Post(ExecutePending);
		}

		internal void ExecutePending()
		{
			while (true)
			{
				Action next;
				lock (pending)
				{
					if (pending.Count == 0)
						return;
					next = pending[0];
					pending.RemoveAt(0);
				}
				next();
			}
		}

		void Pop(int count)
		{
			if (count == 0 || backStack.Count == 0)
				return;
			for (var i = 0; i < count && backStack.Count > 0; i++)
			{
				foreach (var (container, fragment) in backStack.Last())
				{
					Added.Remove(fragment);
					fragment.IsAdded = false;
					Activity.FindViewById<ViewGroup>(container)?.RemoveView(fragment.View);
				}
				backStack.RemoveAt(backStack.Count - 1);
			}
			BackStackChanged?.Invoke(this, EventArgs.Empty);
		}

		internal void Commit(List<(int container, Fragment fragment)> adds, bool toBackStack)
		{
			foreach (var (container, fragment) in adds)
			{
				var parent = Activity.FindViewById<ViewGroup>(container);
				fragment.Activity = Activity;
				fragment.OnCreate(null);
				fragment.View = fragment.OnCreateView(Activity.LayoutInflater, parent, null);
				parent.AddView(fragment.View);
				containers[fragment] = container;
				Added.Add(fragment);
				fragment.IsAdded = true;
				fragment.OnResume();
			}
			if (toBackStack)
			{
				backStack.Add(adds);
				BackStackChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager manager;
		readonly List<(int, Fragment)> adds = new List<(int, Fragment)>();
		bool toBackStack;

		internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

		public FragmentTransaction Add(int containerViewId, Fragment fragment) { adds.Add((containerViewId, fragment)); return this; }

		public FragmentTransaction AddToBackStack(string name) { toBackStack = true; return this; }

		public FragmentTransaction SetTransition(FragmentTransit transit) => this;

		public int Commit()
		{
			manager.Enqueue(() => manager.Commit(adds, toBackStack));
			// Always 0 in this stub; Android returns the back stack entry's identifier, or a
			// negative number when AddToBackStack was not called.
			return 0;
		}
	}

	/// <summary>A window over the activity, listed by the Host while it shows.</summary>
	public class Dialog : Java.Lang.Object
	{
		/// <summary>As on a phone, a dialog is made on the UI thread: no other thread has a looper for its handler.</summary>
		public Dialog(Context context)
		{
			if (!Host.OnUiThread)
				throw new InvalidOperationException("Can't create handler inside thread that has not called Looper.prepare()");
			Owner = context;
		}

		public Context Owner { get; }
		public string TitleText { get; protected set; }
		public string MessageText { get; protected set; }
		public bool IsShowing { get; private set; }

		public virtual void Show()
		{
			Host.Post(() =>
			{
				IsShowing = true;
				lock (Host.Dialogs) Host.Dialogs.Add(this);
			});
		}

		public void Dismiss() => Host.Post(() =>
		{
			IsShowing = false;
			lock (Host.Dialogs) Host.Dialogs.Remove(this);
		});

		public void Hide() => Dismiss();

		public void SetTitle(string title) => TitleText = title;
	}

	public enum ProgressDialogStyle { Spinner = 0, Horizontal = 1 }

	public class ProgressDialog : Dialog
	{
		public ProgressDialog(Context context) : base(context) { }

		/// <summary>
		/// The theme is ignored here, and SetProgressStyle below does nothing; Android styles the
		/// dialog with both.
		/// </summary>
		public ProgressDialog(Context context, int theme) : base(context) { }

		public void SetProgressStyle(ProgressDialogStyle style) { }

		public void SetMessage(string message) => MessageText = message;
	}

	public class DatePickerDialog : Dialog
	{
		readonly IOnDateSetListener listener;

		public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth)
			: this(context, 0, listener, year, monthOfYear, dayOfMonth) { }

		public DatePickerDialog(Context context, int theme, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : base(context)
		{
			this.listener = listener;
			Date = new DateTime(year, monthOfYear + 1, dayOfMonth);
		}

		public DateTime Date { get; }

		/// <summary>The user picks a date: the listener gets it with months counted from 0.</summary>
		public void SetDate(DateTime date)
		{
			Dismiss();
			listener.OnDateSet(new DatePicker(Owner), date.Year, date.Month - 1, date.Day);
		}

		public interface IOnDateSetListener
		{
			void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth);
		}
	}

	public class Notification : Java.Lang.Object
	{
		public string Title { get; private set; }
		public string Text { get; private set; }
		public PendingIntent ContentIntent { get; private set; }

		public class Builder
		{
			readonly Notification notification = new Notification();

			public Builder(Context context) { }

			public Builder SetSmallIcon(int icon) => this;
			public Builder SetContentTitle(string title) { notification.Title = title; return this; }
			public Builder SetContentText(string text) { notification.Text = text; return this; }
			public Builder SetAutoCancel(bool autoCancel) => this;
			public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
			public Notification Build() => notification;
		}
	}

	public class NotificationManager : Java.Lang.Object
	{
		public void Notify(int id, Notification notification)
		{
			lock (Host.Notifications) Host.Notifications.Add(notification);
			Host.Output("notification: " + notification.Title + ": " + notification.Text);
		}
	}

	[Flags]
	public enum PendingIntentFlags { OneShot = 0x40000000 }

	public class PendingIntent : Java.Lang.Object
	{
		PendingIntent(Context context, Intent intent) { this.context = context; this.intent = intent; }

		readonly Context context;
		readonly Intent intent;

		/// <summary>
		/// The requestCode and flags are ignored, so OneShot does not stop a second Send; Android
		/// cancels a one-shot intent after its first send.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);

		public void Send() => context.StartActivity(intent);
	}

	public class Service : ContextWrapper
	{
		internal virtual void PerformStart(Intent intent) { }
	}

	public abstract class IntentService : Service
	{
		protected IntentService(string name) { }

		protected abstract void OnHandleIntent(Intent intent);

		internal override void PerformStart(Intent intent) => OnHandleIntent(intent);
	}
}
