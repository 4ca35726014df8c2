/*
 * Shows a screen of full-version options as a list of three strings and reacts to taps by index.
 * The third entry shows a spinner dialog, waits on a thread-pool thread, and then dismisses the
 * dialog on the UI thread. Every other entry shows a warning dialog. OnResume sets the action bar
 * and toolbar when MainActivity is the host and rebinds the list.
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
using System.Threading;
using Android.Webkit;
using Android.Net;
using Android.Text;

namespace Velbera.Droid
{
	public class FragmentBuyFullVersion : Fragment
	{
		Android.Support.V7.App.AppCompatActivity context;

		RecyclerView mRecyclerView;
		DefaultAdapter mAdapter;
		RecyclerView.LayoutManager mLayoutManager;

		/// <summary>
		/// The click indices below depend on its order.
		/// </summary>
		List<string> Items { get; set; }

		/// <summary>
		/// The activity is kept so dialogs, strings and the UI-thread callback can use it after the
		/// view is recreated.
		/// </summary>
		public FragmentBuyFullVersion(Android.Support.V7.App.AppCompatActivity context)
		{
			this.context = context;

			Items = new List<string>()
				{
					context.GetString(Resource.String.full_version_item1),
					context.GetString(Resource.String.full_version_item2),
					context.GetString(Resource.String.full_version_item3)
				};
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// The fragment instance, along with its context and Items, is kept across
			// configuration changes instead of being rebuilt.
			RetainInstance = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragmentBuyFullVersion, container, false);

			mRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);

			mLayoutManager = new LinearLayoutManager(context);
			mRecyclerView.SetLayoutManager(mLayoutManager);

			mAdapter = new DefaultAdapter(context, Items);

			mAdapter.ItemClick += (object sender, int position) => {

				switch (position)
				{
					// Index 2 is the third string, full_version_item3.
					case 2:
						{
							ProgressDialog progressDialog;

							// The AppCompat dialog style is used only above KitKat; older versions
							// get the default theme.
							if (Build.VERSION.SdkInt > BuildVersionCodes.Kitkat)
							{
								progressDialog = new ProgressDialog(context, Resource.Style.AppCompatDialogStyle);
							}
							else
							{
								progressDialog = new ProgressDialog(context);
							}

							progressDialog.SetProgressStyle(Android.App.ProgressDialogStyle.Spinner);
							progressDialog.SetTitle(GetString(Resource.String.getsettings));
							progressDialog.SetMessage(GetString(Resource.String.getsettingswait));
							progressDialog.Show();
							// The five-second sleep runs off the UI thread so the spinner stays
							// animated. The dialog can only be dismissed from the UI thread, hence
							// RunOnUiThread.
							ThreadPool.QueueUserWorkItem(o =>
							{
								Thread.Sleep(5000);

								bool result = true;

								context.RunOnUiThread(() =>
								{
									progressDialog.Dismiss();

									// While result is true, dismissing the spinner is the only
									// visible effect; a false result would show the
									// fullVersionInMoment warning instead.
									if (result)
									{

									}
									else
									{
										Statics.GetDialog(context, GetString(Resource.String.warning), GetString(Resource.String.fullVersionInMoment), null).Show();
									}
								});
							});

							break;
						}
					default:
						{
							// Tapping index 0 or 1 shows the fullVersionInDevelopment warning.
							Statics.GetDialog(context, GetString(Resource.String.warning), GetString(Resource.String.fullVersionInDevelopment), null).Show();
							break;
						}
				}
			};

			mRecyclerView.AddItemDecoration(new VerticalSpaceItemDecoration(5));

			mRecyclerView.SetAdapter(mAdapter);

			return view;
		}

		public override void OnResume()
		{
			// The toolbar setup runs only for an exact MainActivity host; other hosts keep their
			// own title.
			if (context.GetType() == typeof(MainActivity))
			{
				context.SupportActionBar.Title = GetString(Resource.String.menu_item6);
				((MainActivity)context).ToolbarLoad(typeof(FragmentBuyFullVersion));
			}

			// Reassigned on every resume so a replaced Items list is picked up.
			mAdapter.Items = Items;
			mAdapter.NotifyDataSetChanged();

			base.OnResume();
		}
	}
}
