// Stand-in for the Android support libraries (appcompat-v7, recyclerview-v7, support-v4, design):
// AppCompatActivity with its action bar, the support AlertDialog, RecyclerView, the drawer and its toggle,
// the navigation view and the search view.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.App
{
	public class AppCompatActivity : Activity
	{
		public ActionBar SupportActionBar { get; private set; }

		/// <summary>
		/// The toolbar is ignored, and each call makes a new action bar whose title is the
		/// activity's own Title.
		/// </summary>
		public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar(this);
	}

	public class ActionBar : Java.Lang.Object
	{
		readonly Activity activity;

		internal ActionBar(Activity activity) { this.activity = activity; }

		public string Title { get => activity.Title; set => activity.Title = value; }

		public void SetHomeButtonEnabled(bool enabled) { }

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
	}

	/// <summary>Follows the drawer: it is the drawer's listener, and the home button opens the drawer while the indicator is on.</summary>
	public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener
	{
		public ActionBarDrawerToggle(Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes) { }

		public bool DrawerIndicatorEnabled { get; set; } = true;

		public virtual void OnDrawerOpened(View drawerView) { }
		public virtual void OnDrawerClosed(View drawerView) { }
		public virtual void OnDrawerSlide(View drawerView, float slideOffset) { }
		public void SyncState() { }
		public void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
		/// <summary>
		/// Only reports whether the item is the home button while the indicator is on; Android's
		/// toggle also opens or closes the drawer itself, which is left to the caller here.
		/// </summary>
		public bool OnOptionsItemSelected(IMenuItem item) => DrawerIndicatorEnabled && item.ItemId == Android.Resource.Id.Home;
	}

	public class AlertDialog : Dialog
	{
		internal AlertDialog(Context context) : base(context) { }

		public View View { get; private set; }
		public (string text, EventHandler<DialogClickEventArgs> handler) Positive { get; private set; }
		public (string text, EventHandler<DialogClickEventArgs> handler) Negative { get; private set; }

		/// <summary>A tap on a button: the dialog closes and the button's handler runs.</summary>
		public void Click(bool positive)
		{
			Dismiss();
			(positive ? Positive : Negative).handler?.Invoke(this, new DialogClickEventArgs());
		}

		public class Builder
		{
			readonly AlertDialog dialog;

			public Builder(Context context) : this(context, 0) { }

			public Builder(Context context, int themeResId) { dialog = new AlertDialog(context); }

			public Builder SetTitle(string title) { dialog.TitleText = title; return this; }
			public Builder SetMessage(string message) { dialog.MessageText = message; return this; }
			public Builder SetView(View view) { dialog.View = view; return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Positive = (text, handler); return this; }
			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(Host.GetString(textId), handler);
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Negative = (text, handler); return this; }
			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(Host.GetString(textId), handler);
			/// <summary>
			/// Gives the same dialog on every call, where Android's builder makes a new dialog each
			/// time.
			/// </summary>
			public AlertDialog Create() => dialog;

			public AlertDialog Show()
			{
				dialog.Show();
				return dialog;
			}
		}
	}
}

namespace Android.Support.V7.Widget
{
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context) : base(context) { }
	}

	public class SwitchCompat : CompoundButton
	{
		public SwitchCompat(Context context) : base(context) { }
	}

	public class SearchView : LinearLayout
	{
		public SearchView(Context context) : base(context) { }

		public string Query { get; set; } = string.Empty;
		public string QueryHint { get; set; }

		public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

		/// <summary>The user types a query and submits it.</summary>
		public bool Submit(string query)
		{
			Query = query;
			var e = new QueryTextSubmitEventArgs(query);
			QueryTextSubmit?.Invoke(this, e);
			return e.Handled;
		}

		public class QueryTextSubmitEventArgs : EventArgs
		{
			public QueryTextSubmitEventArgs(string query) { Query = query; }
			public string Query { get; }
			public bool Handled { get; set; }
		}
	}

	public class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public LinearLayoutManager(Context context) { }
	}

	/// <summary>Shows a row per adapter item: its view type, a holder and its binding. After NotifyDataSetChanged the rows'
	/// holders are bound again, each to a row of its own view type, as a RecyclerView reuses them.</summary>
	public class RecyclerView : ViewGroup
	{
		Adapter adapter;
		readonly List<ItemDecoration> decorations = new List<ItemDecoration>();

		public RecyclerView(Context context) : base(context) { }

		public List<ViewHolder> Holders { get; } = new List<ViewHolder>();

		public void SetLayoutManager(LayoutManager layout) { }

		public void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);

		public void SetAdapter(Adapter adapter)
		{
			this.adapter = adapter;
			adapter.Attached.Add(this);
			Holders.Clear();
			Rebuild();
		}

		internal void Rebuild()
		{
			RemoveAllViews();
			var scrap = Holders.ToList();
			Holders.Clear();
			// Every item is bound and added at once, where a RecyclerView binds only the rows it
			// lays out.
			for (var i = 0; i < adapter.ItemCount; i++)
			{
				var type = adapter.GetItemViewType(i);
				var holder = scrap.FirstOrDefault(h => h.ItemViewType == type) ?? adapter.OnCreateViewHolder(this, type);
				scrap.Remove(holder);
				holder.ItemViewType = type;
				holder.Position = i;
				adapter.OnBindViewHolder(holder, i);
				foreach (var decoration in decorations)
					decoration.GetItemOffsets(new Android.Graphics.Rect(), holder.ItemView, this, new State());
				Holders.Add(holder);
				AddView(holder.ItemView);
			}
		}

		public abstract class Adapter : Java.Lang.Object
		{
			internal readonly List<RecyclerView> Attached = new List<RecyclerView>();

			public abstract int ItemCount { get; }
			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
			public abstract void OnBindViewHolder(ViewHolder holder, int position);
			public virtual int GetItemViewType(int position) => 0;

			public void NotifyDataSetChanged()
			{
				foreach (var view in Attached)
					view.Rebuild();
			}
		}

		public abstract class ViewHolder : Java.Lang.Object
		{
			protected ViewHolder(View itemView) { ItemView = itemView; }

			public View ItemView { get; }
			public int Position { get; internal set; }
			public int ItemViewType { get; internal set; }
		}

		public abstract class LayoutManager : Java.Lang.Object { }

		public class State : Java.Lang.Object { }

		public abstract class ItemDecoration : Java.Lang.Object
		{
			public virtual void GetItemOffsets(Android.Graphics.Rect outRect, View view, RecyclerView parent, State state) { }
		}
	}
}

namespace Android.Support.V4.View
{
	public static class GravityCompat
	{
		public const int Start = (int)GravityFlags.Start;
	}

	public static class MenuItemCompat
	{
		public static Android.Views.View GetActionView(IMenuItem item) => item.ActionView;
	}
}

namespace Android.Support.V4.Widget
{
	/// <summary>Holds the content and the drawer (its last child); opening and closing tell the listener.</summary>
	public class DrawerLayout : ViewGroup
	{
		IDrawerListener listener;

		public DrawerLayout(Context context) : base(context) { }

		public bool Open { get; private set; }

		public Android.Views.View Drawer => GetChildAt(ChildCount - 1);

		public void SetDrawerListener(IDrawerListener listener) => this.listener = listener;

		public bool IsDrawerOpen(int gravity) => Open;

		public void OpenDrawer(int gravity)
		{
			// Opens at once: the listener hears the slide and the opening before this returns,
			// where Android animates the drawer and calls the listener as the frames pass.
			Open = true;
			listener?.OnDrawerSlide(Drawer, 1f);
			listener?.OnDrawerOpened(Drawer);
		}

		public void CloseDrawer(int gravity)
		{
			if (!Open)
				return;
			Open = false;
			listener?.OnDrawerSlide(Drawer, 0f);
			listener?.OnDrawerClosed(Drawer);
		}

		public void CloseDrawers() => CloseDrawer(0);

		public interface IDrawerListener
		{
			void OnDrawerOpened(Android.Views.View drawerView);
			void OnDrawerClosed(Android.Views.View drawerView);
			void OnDrawerSlide(Android.Views.View drawerView, float slideOffset);
		}
	}
}

namespace Android.Support.Design.Widget
{
	public class NavigationView : FrameLayout
	{
		public NavigationView(Context context) : base(context) { }

		public IMenu Menu { get; } = new Android.Views.Menu();

		public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

		/// <summary>A tap on one of the drawer's items.</summary>
		public void SelectItem(int id) => NavigationItemSelected?.Invoke(this,
			new NavigationItemSelectedEventArgs(Menu.FindItem(id) ?? throw new InvalidOperationException("no drawer item " + Android.App.Host.ResourceName("Id", id))));

		public class NavigationItemSelectedEventArgs : EventArgs
		{
			public NavigationItemSelectedEventArgs(IMenuItem menuItem) { MenuItem = menuItem; }
			public IMenuItem MenuItem { get; }
		}
	}
}
