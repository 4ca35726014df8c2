// Stand-in for Android.Views of Mono.Android: views and view groups, the layout and menu inflaters that
// build them from the app's resource files, menus, and the window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	[Flags]
	public enum GravityFlags { Left = 3, Start = 0x800003 }

	[Flags]
	public enum WindowManagerFlags { TranslucentStatus = 0x4000000, DrawsSystemBarBackgrounds = int.MinValue }

	public class View : Java.Lang.Object
	{
		public View(Context context) { Context = context; }

		public Context Context { get; }
		public int Id { get; set; }
		public object Tag { get; set; }
		public ViewStates Visibility { get; set; }
		public ViewGroup Parent { get; internal set; }
		/// <summary>
		/// Always null here, where Android gives a token once the view is attached to a window.
		/// </summary>
		public Android.OS.IBinder WindowToken => null;

		public event EventHandler Click;

		/// <summary>A tap on the view: its click handlers run.</summary>
		public virtual bool PerformClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
			return Click != null;
		}

		public T FindViewById<T>(int id) where T : View => (T)Find(id);

		internal virtual View Find(int id) => Id == id ? this : null;

		/// <summary>This view and all views beneath it, depth first.</summary>
		public virtual IEnumerable<View> Descendants() { yield return this; }
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }

		public int ChildCount => children.Count;

		public View GetChildAt(int index) => children[index];

		public void AddView(View child)
		{
			// A null child is skipped silently, and a child that already has a parent is taken as
			// well; Android throws in both cases.
			if (child == null)
				return;
			child.Parent = this;
			children.Add(child);
		}

		/// <summary>
		/// Parent stays set on a removed view here, and likewise for RemoveAllViews, while Android
		/// clears it.
		/// </summary>
		public void RemoveView(View view) => children.Remove(view);

		public void RemoveAllViews() => children.Clear();

		internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

		public override IEnumerable<View> Descendants() => base.Descendants().Concat(children.ToList().SelectMany(c => c.Descendants()));
	}

	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;

		internal LayoutInflater(Context context) { this.context = context; }

		public static LayoutInflater From(Context context) => new LayoutInflater(context);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var view = resource == Android.Resource.Layout.SimpleListItem1
				? new Widget.TextView(context) { Id = Android.Resource.Id.Text1 }
				: Build(Host.Xml("layout/" + Host.ResourceName("Layout", resource) + ".axml").Root);
			if (attachToRoot)
				root.AddView(view);
			return view;
		}

		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
		static readonly XNamespace app = "http://schemas.android.com/apk/res-auto";

		View Build(XElement element)
		{
			var name = element.Name.LocalName.Split('.').Last();
			var type = Types.TryGetValue(name, out var found) ? found : throw new InvalidOperationException("unknown view element " + element.Name.LocalName);
			var view = (View)Activator.CreateInstance(type, context);
			// Of the layout's attributes only id, visibility, text, hint, orientation and the
			// navigation menu are read; the rest, sizes and margins among them, are ignored.
			var id = (string)element.Attribute(android + "id");
			if (id != null)
				view.Id = Host.ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
			switch ((string)element.Attribute(android + "visibility"))
			{
				case "gone": view.Visibility = ViewStates.Gone; break;
				case "invisible": view.Visibility = ViewStates.Invisible; break;
			}
			if (view is Widget.TextView text)
			{
				text.Text = Host.Text((string)element.Attribute(android + "text")) ?? string.Empty;
				text.Hint = Host.Text((string)element.Attribute(android + "hint"));
			}
			if (view is Widget.LinearLayout linear && (string)element.Attribute(android + "orientation") == "vertical")
				linear.Orientation = Widget.Orientation.Vertical;
			if (view is Android.Support.Design.Widget.NavigationView navigation && element.Attribute(app + "menu") is XAttribute menu)
				MenuInflater.Inflate(menu.Value.Substring(menu.Value.IndexOf('/') + 1), navigation.Menu);
			if (view is ViewGroup group)
				foreach (var child in element.Elements())
					group.AddView(Build(child));
			return view;
		}

		static readonly Dictionary<string, Type> Types = new[]
		{
			typeof(Widget.LinearLayout), typeof(Widget.FrameLayout), typeof(Widget.TextView), typeof(Widget.Button),
			typeof(Widget.EditText), typeof(Widget.ImageView), typeof(Widget.ListView), typeof(Webkit.WebView),
			typeof(Android.Support.V7.Widget.RecyclerView), typeof(Android.Support.V7.Widget.Toolbar),
			typeof(Android.Support.V7.Widget.SwitchCompat), typeof(Android.Support.V4.Widget.DrawerLayout),
			typeof(Android.Support.Design.Widget.NavigationView)
		}.ToDictionary(t => t.Name);
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		string Title { get; }
		bool IsVisible { get; }
		View ActionView { get; }
		IMenuItem SetChecked(bool check);
		IMenuItem SetVisible(bool visible);
		bool ExpandActionView();
		bool CollapseActionView();
	}

	public interface IMenu
	{
		IMenuItem FindItem(int id);
		IList<IMenuItem> Items { get; }
	}

	public class MenuItem : Java.Lang.Object, IMenuItem
	{
		public MenuItem(int id, string title = null, View actionView = null) { ItemId = id; Title = title; ActionView = actionView; }

		public int ItemId { get; }
		public string Title { get; }
		public View ActionView { get; }
		public bool IsVisible { get; private set; } = true;
		public bool IsChecked { get; private set; }
		public bool IsActionViewExpanded { get; private set; }

		public IMenuItem SetChecked(bool check) { IsChecked = check; return this; }
		public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
		public bool ExpandActionView() => IsActionViewExpanded = true;

		/// <summary>As Android's collapsible search view does, collapsing clears the query.</summary>
		public bool CollapseActionView()
		{
			IsActionViewExpanded = false;
			if (ActionView is Android.Support.V7.Widget.SearchView search)
				search.Query = string.Empty;
			return true;
		}
	}

	public class Menu : Java.Lang.Object, IMenu
	{
		public IList<IMenuItem> Items { get; } = new List<IMenuItem>();

		public IMenuItem FindItem(int id) => Items.FirstOrDefault(x => x.ItemId == id);
	}

	public class MenuInflater : Java.Lang.Object
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
		static readonly XNamespace app = "http://schemas.android.com/apk/res-auto";

		public void Inflate(int menuRes, IMenu menu) => Inflate(Host.ResourceName("Menu", menuRes), menu);

		internal static void Inflate(string name, IMenu menu)
		{
			foreach (var item in Host.Xml("menu/" + name + ".xml").Descendants("item"))
			{
				var id = (string)item.Attribute(android + "id");
				var actionClass = (string)item.Attribute(app + "actionViewClass");
				View actionView = actionClass == null ? null
					: actionClass.EndsWith(".SearchView") ? new Android.Support.V7.Widget.SearchView(Application.Context)
					: throw new InvalidOperationException("unknown action view " + actionClass);
				menu.Items.Add(new MenuItem(Host.ResourceId("Id", id.Substring(id.IndexOf('/') + 1)),
					Host.Text((string)item.Attribute(android + "title")), actionView));
			}
		}
	}

	public class Window : Java.Lang.Object
	{
		/// <summary>
		/// Both do nothing here: the window's flags are not kept.
		/// </summary>
		public void AddFlags(WindowManagerFlags flags) { }
		public void ClearFlags(WindowManagerFlags flags) { }
	}

	public interface IWindowManager : Java.Lang.IJavaObject { }

	public class WindowManager : Java.Lang.Object, IWindowManager { }
}

namespace Android.Views.InputMethods
{
	public enum ImeAction { Search = 3 }

	[Flags]
	public enum HideSoftInputFlags { NotAlways = 2 }

	public class InputMethodManager : Java.Lang.Object
	{
		/// <summary>
		/// Does nothing here and always reports true.
		/// </summary>
		public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
	}
}
