/*
 * Shows the settings menu as four strings and routes taps by index. Index 3 restarts the loading
 * activity with a full load and closes the current one. Indices 0 to 2 open
 * FragmentSettingsInfoProduct with a type name that selects which settings it shows. The
 * constructor makes sure Global.Settings exists before any settings screen uses it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
using Android.Support.V7.App;
using System.Collections.Generic;

namespace Velbera.Droid
{
	public class FragmentSettings : Fragment
	{
		readonly AppCompatActivity context;

		RecyclerView mRecyclerView;
		DefaultAdapter mAdapter;
		RecyclerView.LayoutManager mLayoutManager;

		List<string> Items { get; set; }

		public FragmentSettings(AppCompatActivity context)
		{
			this.context = context;

			// Click handling relies on this order: item3 is index 0, item2 is 1, item4 is 2, and
			// item5 is 3.
			Items = new List<string>()
				{

					context.GetString(Resource.String.item3),
					context.GetString(Resource.String.item2),
					context.GetString(Resource.String.item4),
					context.GetString(Resource.String.item5)
				};

			if (Global.Settings == null)
			{
				Global.Settings = new ItemSettings();
			}
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			RetainInstance = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragmentSettings, container, false);

			mRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);

			mLayoutManager = new LinearLayoutManager(context);
			mRecyclerView.SetLayoutManager(mLayoutManager);

			mAdapter = new DefaultAdapter(context, Items);

			mAdapter.ItemClick += (object sender, int position) =>
			{

				if (position == 3)
				{
					// LoadActivity receives FullLoad = true. The current activity is finished so
					// it doesn't stay on the back stack.
					var mainIntent = new Intent(Application.Context, typeof(LoadActivity));
					mainIntent.PutExtra("FullLoad", true);
					StartActivity(mainIntent);
					context.Finish();
				}
				else
				{
					string typeview;

					// For example, tapping item4 (index 2) passes "SettingsInfoProduct", the same
					// type DetailAdapter looks up to decide which product fields it shows.
					if (position == 2)
					{
						typeview = "SettingsInfoProduct";
					}
					else if (position == 1)
					{
						typeview = "SettingsTypeSearch";
					}
					else
					{
						typeview = "SettingsBrowerInfo";
					}

					((MainActivity)context).ShowFragment(typeof(FragmentSettingsInfoProduct), typeview);
				}
			};

			mRecyclerView.AddItemDecoration(new VerticalSpaceItemDecoration(5));

			mRecyclerView.SetAdapter(mAdapter);

			return view;
		}

		public override void OnResume()
		{
			if (context.GetType() == typeof(MainActivity))
			{
				context.SupportActionBar.Title = GetString(Resource.String.menu_settings);
				((MainActivity)context).ToolbarLoad(typeof(FragmentSettings));
			}

			base.OnResume();
		}
	}
}
