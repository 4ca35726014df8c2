/*
 * Shows the signed-in user's name, email and region as a list, and opens AuthorizationActivity
 * when Global.Settings holds no user. The adapter starts with no items. OnResume builds the three
 * lines from Global.Settings.User and hands them to the adapter. A tap shows the tapped line in a
 * toast.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;

using Velbera;

namespace Velbera.Droid
{
	public class FragmentProfile : Fragment
	{
		readonly AppCompatActivity context;

		RecyclerView mRecyclerView;
		DefaultAdapter mAdapter;
		RecyclerView.LayoutManager mLayoutManager;

		public FragmentProfile(AppCompatActivity context)
		{
			this.context = context;
		}

		/// <summary>
		/// Null until OnResume finds a user; the click handler reads this property, so it sees the
		/// lines set by the latest OnResume.
		/// </summary>
		List<string> Items { get; set; }

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			RetainInstance = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View v = inflater.Inflate(Resource.Layout.FragmentProfile, container, false);

			mRecyclerView = v.FindViewById<RecyclerView>(Resource.Id.RecyclerView);

			LinearLayoutManager linearLayoutManager = new LinearLayoutManager(context);

			mRecyclerView.SetLayoutManager(linearLayoutManager);

			mAdapter = new DefaultAdapter(context, Items);

			mAdapter.ItemClick += delegate (object sender, int position)
			{
				Toast.MakeText(context, Items[position], ToastLength.Short).Show();
			};

			mRecyclerView.AddItemDecoration(new VerticalSpaceItemDecoration(5));
			mRecyclerView.SetAdapter(mAdapter);

			// Creates empty settings on first use so the User check below cannot hit a null
			// Settings.
			if (Global.Settings == null)
			{
				Global.Settings = new ItemSettings();
			}
			if (Global.Settings.User == null)
			{
				// Only starts the authorization screen; the view is still returned, and the list
				// stays empty until a user exists.
				StartActivity(new Intent(Application.Context, typeof(AuthorizationActivity)));
			}

			return v;
		}

		public override void OnResume()
		{
			if (context.GetType() == typeof(MainActivity))
			{
				context.SupportActionBar.Title = GetString(Resource.String.menu_profile);
				(context as MainActivity).ToolbarLoad(typeof(FragmentProfile));
			}

			if (Global.Settings == null)
			{
				Global.Settings = new ItemSettings();
			}

			if (Global.Settings.User != null)
			{
				List<string> Items = new List<string>();
				Items.Add(Global.Settings.User.Name);
				Items.Add(Global.Settings.User.Email);
				// A user without a region gets the "not selected" text as the third line.
				Items.Add(Global.Settings.User.Region != null ? Global.Settings.User.Region.Name : context.GetString(Resource.String.activity_registration_descktop_not_select));
				this.Items = Items;

				// Replaces the adapter's list reference rather than adding to it, so repeated
				// resumes do not duplicate lines.
				mAdapter.Items = Items;
				mAdapter.NotifyDataSetChanged();
			}
			base.OnResume();
		}
	}
}
