/*
 * Hosts the navigation drawer, the toolbar and the search box around one frame in which fragments
 * are stacked. ShowFragment adds each new fragment on top in main_activity_frame_layout and pushes
 * it on the back stack. A drawer choice first clears the whole stack. The drawer icon shows only
 * while one entry is on the stack; otherwise Home pops back. After a pop started from Home or
 * Back, the BackStackChanged handler calls OnResume on the fragment now on top, so it can redo its
 * title and toolbar.
 */
using System;
using System.Threading;
using System.Linq;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Net;

namespace Velbera.Droid
{
	[Activity (Label = "@string/app_name", Icon = "@drawable/icon", ScreenOrientation=ScreenOrientation.Portrait)]
	public class MainActivity : AppCompatActivity
	{
		DrawerLayout drawerLayout;
		NavigationView navigationView;
		MyActionBarDrawerToggle drawerToggle;
		FragmentTransaction fragmentTx { get; set; }
		FragmentBuyFullVersion fragmentBuyFullVersion { get; set; }
		FragmentFavorite fragmentFavorite { get; set; }
		FragmentInfoHelp fragmentInfoHelp { get; set; }

		Android.Support.V7.Widget.Toolbar toolbar;
		bool doubleBackToExitPressedOnce = false;
		/// <summary>
		/// Set just before a pop from Home or Back, so the BackStackChanged handler knows to re-run
		/// OnResume on the uncovered fragment; the handler then clears it.
		/// </summary>
		bool FragmentUpdateByPop = false;

		/// <summary>
		/// Static reference to the most recently created MainActivity, set at the end of OnCreate.
		/// </summary>
		public static AppCompatActivity Activity {get;set;}

		IMenuItem itemMenuSearch { get; set;}
		public Android.Support.V7.Widget.SearchView mSearchView;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			Xamarin.Insights.Initialize ("YOUR_INSIGHTS_API_KEY", this);

			if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat) {
				Window.ClearFlags (WindowManagerFlags.TranslucentStatus);
				Window.AddFlags (WindowManagerFlags.DrawsSystemBarBackgrounds);
			}


			// Set our view from the "main" layout resource
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.activity_main);

			toolbar = FindViewById<Android.Support.V7.Widget.Toolbar> (Resource.Id.main_activity_toolbar);
			SetSupportActionBar (toolbar);
			SupportActionBar.SetHomeButtonEnabled (true);
			SupportActionBar.SetDisplayHomeAsUpEnabled (true);


			drawerLayout = FindViewById<DrawerLayout> (Resource.Id.main_activity_drawerlayout);
			navigationView = FindViewById<NavigationView> (Resource.Id.main_activity_navigationview);
			navigationView.Tag = (int)ElementsState.Normal;
			navigationView.NavigationItemSelected += (sender, e) => {
				e.MenuItem.SetChecked(true);
				drawerLayout.CloseDrawers();
				drawerToggle.DrawerIndicatorEnabled = true;
				// Pops every entry, the first one included, so the chosen fragment becomes the
				// only entry and the drawer icon stays on.
				FragmentManager.PopBackStack(null, PopBackStackFlags.Inclusive);

				// The switch is queued through the thread pool and back onto the UI thread, so it
				// runs after this handler returns rather than inside it.
				ThreadPool.QueueUserWorkItem (o => {
					RunOnUiThread(() => {
						switch (e.MenuItem.ItemId)
						{
						case Resource.Id.menu_main:
							ShowFragment(new FragmentMain(this));
							break;
						case Resource.Id.menu_filter_list:
							ShowFragment(new FragmentFilterList(this));
							// Opens the search box right away for the filter list; ShowFragment
							// had collapsed it just before.
							itemMenuSearch.ExpandActionView();
							break;
						case Resource.Id.menu_more_info:
							ShowFragment(new FragmentInfoHelp(this));
							break;
						case Resource.Id.menu_favorite:
							fragmentFavorite = new FragmentFavorite(this);
							ShowFragment(fragmentFavorite);
							break;
						case Resource.Id.menu_speshal:
							ShowFragment(new FragmentSpeshal(this));
							break;
						case Resource.Id.menu_settings:
							ShowFragment(new FragmentSettings(this));
							break;
						case Resource.Id.menu_profile:
							ShowFragment(new FragmentProfile(this));
							break;
						case Resource.Id.menu_item6:
							fragmentBuyFullVersion = new FragmentBuyFullVersion(this);
							ShowFragment(fragmentBuyFullVersion);
							break;
						default:
							ShowFragment(new FragmentMain(this));
							break;
						}
					});
				});

			};

			drawerToggle = new MyActionBarDrawerToggle (this, drawerLayout,Resource.String.open_menu,Resource.String.close_menu);
			drawerLayout.SetDrawerListener (drawerToggle);
			drawerToggle.SyncState ();
			
			SupportActionBar.Title = GetString(Resource.String.menu_main_title);

			// For example, with main plus detail stacked (2 entries) the drawer icon is hidden and
			// Home acts as Up; popping back to 1 entry shows the icon again.
			FragmentManager.BackStackChanged += (sender, e) => {
				drawerToggle.DrawerIndicatorEnabled = FragmentManager.BackStackEntryCount == 1;              
				
				if (FragmentUpdateByPop) {
					// Fragments are added over each other, so the uncovered one gets no fresh
					// OnResume from the system; calling it here lets it reset the title and
					// toolbar.
					FragmentManager.FindFragmentById (Resource.Id.main_activity_frame_layout).OnResume ();
					FragmentUpdateByPop = false;
				}
			}; 

			// Runs only when the frame is empty, so a re-created activity does not stack a second
			// FragmentMain over restored fragments.
			if (FragmentManager.FindFragmentById (Resource.Id.main_activity_frame_layout) == null) {
				ShowFragment (new FragmentMain (this));
			}



			Activity = this;




		}

		/// <summary>
		/// Collapses the search box first, so a new screen does not open with the old query
		/// expanded. A fragment that is already visible is skipped.
		/// </summary>
		void ShowFragment(Fragment fragment)
		{
			if (itemMenuSearch != null)
			{
				itemMenuSearch.CollapseActionView ();
			}
			if (fragment.IsVisible) {
				return;
			}
			fragmentTx = FragmentManager.BeginTransaction ();
			fragmentTx.SetTransition(FragmentTransit.FragmentFade);
			fragmentTx.Add(Resource.Id.main_activity_frame_layout, fragment);
			// Each fragment gets its own back-stack entry. The drawer-icon rule and the pops in
			// OnBackPressed count these entries.
			fragmentTx.AddToBackStack (null);
			fragmentTx.Commit();
		}

		/// <summary>
		/// Lets fragments open another screen by type. data, data2 and data3 are cast to what each
		/// constructor takes, and a type name not listed here does nothing. Matching is on the
		/// simple Name, so a renamed class falls to default.
		/// </summary>
		public void ShowFragment(Type fragmentType, object data = null, object data2 = null, object data3 = null)
		{
			switch (fragmentType.Name)
			{
			case "FragmentMain":
				ShowFragment(new FragmentMain(this));
				break;
			case "FragmentSearch":
				ShowFragment(new FragmentSearch(this, data as ItemVolume, data2 as string, data3 as List<ItemFilter>));
				break;
			case "FragmentFilterList":
				ShowFragment(new FragmentFilterList(this));
				break;
			case "FragmentDetail":
				ShowFragment(new FragmentDetail(this, data as ItemProduct));
				break;
			case "FragmentSettingsInfoProduct":
				ShowFragment(new FragmentSettingsInfoProduct(this, data as String));
				break;
			case "FragmentSpeshalDetail":
				ShowFragment(new FragmentSpeshalDetail(this, data as ItemSpeshal));
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Shows the search action only for the filter list and search screens, and hides it for
		/// every other type.
		/// </summary>
		public void ToolbarLoad(Type fragmentType)
		{
			switch (fragmentType.Name)
			{
			case "FragmentFilterList":
			case "FragmentSearch":
				itemMenuSearch.SetVisible (true);
				break;
			default:
				if (itemMenuSearch != null)
					itemMenuSearch.SetVisible (false);
				break;
			}
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.main_activity_actions, menu);
			// Stored for ShowFragment, ToolbarLoad and the drawer handler; it stays null until the
			// menu has been created.
			itemMenuSearch = menu.FindItem(Resource.Id.action_search);
			var searchItem = MenuItemCompat.GetActionView(itemMenuSearch);

			mSearchView = searchItem.JavaCast<Android.Support.V7.Widget.SearchView>();
			mSearchView.QueryHint = GetString( Resource.String.search_hint ) ;

			mSearchView.QueryTextSubmit += (s, e) => 
			{
				try
				{
				var imm = (Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService);
				imm.HideSoftInputFromWindow(this.CurrentFocus.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.NotAlways);
				}
				catch (Exception ex)
				{
					System.Console.WriteLine(ex);
				}
				// Submitting from a search screen reruns the search with its current volume and
				// the new query. Submitting from the filter list opens a search with the list's
				// filters. On other screens nothing opens.
				if (FragmentManager.FindFragmentById(Resource.Id.main_activity_frame_layout).GetType() == typeof(FragmentSearch))
				{
					ShowFragment(typeof(FragmentSearch), (FragmentManager.FindFragmentById(Resource.Id.main_activity_frame_layout) as FragmentSearch).currentItemVolume, e.Query, null);
				}
				if (FragmentManager.FindFragmentById(Resource.Id.main_activity_frame_layout).GetType() == typeof(FragmentFilterList))
				{
					ShowFragment(typeof(FragmentSearch), null, e.Query, (FragmentManager.FindFragmentById(Resource.Id.main_activity_frame_layout) as FragmentFilterList).ItemFilters);
				}

				// Collapses the box and marks the event handled, so the SearchView skips its
				// default submit action.
				itemMenuSearch.CollapseActionView();
				e.Handled = true;
			};


			// Hidden at first; each fragment's OnResume turns it on through ToolbarLoad where
			// needed.
			itemMenuSearch.SetVisible(false);
			return true;

		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{

			switch (item.ItemId)
			{
			case Android.Resource.Id.Home:

				// With the drawer icon off (more than one entry), Home works as Up and pops one
				// fragment.
				if (!drawerToggle.DrawerIndicatorEnabled)
				{
					FragmentUpdateByPop = true;
					FragmentManager.PopBackStack ();
					return true;
				}

				drawerLayout.OpenDrawer (GravityCompat.Start);
				drawerToggle.OnOptionsItemSelected (item);
				return true;
			}
			return base.OnOptionsItemSelected (item);
		}


		/// <summary>
		/// Records under DrawerState whether the left drawer is open, as "Opened" or "Closed".
		/// </summary>
		protected override void OnSaveInstanceState(Bundle outState)
		{ 
			if (drawerLayout.IsDrawerOpen ((int)GravityFlags.Left)) {
				outState.PutString ("DrawerState", "Opened");
			} else {
				outState.PutString ("DrawerState", "Closed");
			}
			base.OnSaveInstanceState (outState);
		}
		protected override void OnPostCreate (Bundle savedInstanceState)
		{
			base.OnPostCreate (savedInstanceState);
			// Syncs the toggle again after state is restored, so the indicator matches whether the
			// drawer is open.
			drawerToggle.SyncState ();
		}

		public override void OnConfigurationChanged (Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged (newConfig);
			drawerToggle.OnConfigurationChanged (newConfig);
		}

		/// <summary>
		/// Order of handling: close an open drawer; otherwise pop one fragment while more than one
		/// is stacked; otherwise require a second Back within 3000 ms to finish.
		/// </summary>
		public override void OnBackPressed()
		{
			if (drawerLayout.IsDrawerOpen((int)GravityFlags.Left))
			{
				drawerLayout.CloseDrawer((int)GravityFlags.Left);
				return;
			}
			if (FragmentManager.BackStackEntryCount > 1)
			{
				FragmentUpdateByPop = true;
				FragmentManager.PopBackStack ();
				return;
			}

			if (doubleBackToExitPressedOnce) {
				Finish ();
				return;
			}
			doubleBackToExitPressedOnce = true;

			Toast.MakeText (this, GetString (Resource.String.double_back), ToastLength.Short).Show();
			new Handler ().PostDelayed (() => {
				doubleBackToExitPressedOnce = false;
			}, 3000);
		}
	}
}
