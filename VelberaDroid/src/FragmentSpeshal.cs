/*
 * Shows a list of ItemSpeshal cards built from Global.DataReklama and reloads it each time the
 * fragment resumes. LoadData shows a spinner, then on a thread-pool thread checks connectivity and
 * calls WebData.GetDataReklama. Back on the UI thread, it swaps the adapter's items for a fresh
 * Helper.ToLocal result and redraws. SpeshalAdapter inflates card_speshal rows through
 * SpeshalDefaultCardHolder, and each row's More button opens FragmentSpeshalDetail for that row
 * through MainActivity.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using System.Collections.Generic;
using System.Threading;
using Android.Graphics;

namespace Velbera.Droid
{
	public class FragmentSpeshal : Fragment
	{ 
		/// <summary>
		/// Host activity passed in through the constructor. It is used for dialogs, the action bar
		/// and RunOnUiThread in place of the fragment's own Activity.
		/// </summary>
		AppCompatActivity context;
		RecyclerView mRecyclerView;
		RecyclerView.LayoutManager mLayoutManager;
		SpeshalAdapter mAdapter;

		public FragmentSpeshal(AppCompatActivity context)
		{
			this.context = context;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			// Keeps this instance and its fields when the activity is re-created, rather than
			// building a new fragment.
			RetainInstance = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.recyclerview, container, false);

			mRecyclerView = view.FindViewById<RecyclerView> (Resource.Id.mListView);

			mLayoutManager = new LinearLayoutManager(context);
			mRecyclerView.SetLayoutManager(mLayoutManager);

			// The first fill uses whatever Global.DataReklama holds at this moment; OnResume then
			// reloads it from the network.
			mAdapter = new SpeshalAdapter (context, Helper.ToLocal(Global.DataReklama));
			mAdapter.ItemClick += (sender, position) => 
			{
			};
			mRecyclerView.AddItemDecoration(new VerticalSpaceItemDecoration(5));
			mRecyclerView.SetAdapter(mAdapter);
			
			return view;
		}

		public override void OnResume()
		{
			// Title and toolbar changes apply only when the host is exactly MainActivity, not a
			// subclass.
			if (context.GetType () == typeof(MainActivity)) {
				context.SupportActionBar.Title = GetString (Resource.String.speshal_actionbar_title);
				(context as MainActivity).ToolbarLoad (GetType ());
			}
			// Runs on every resume, including a return from the detail screen, so the list is
			// fetched again each time.
			LoadData ();
			base.OnResume();
		}

		public void LoadData()
		{ 
			ProgressDialog progress;
			if (Build.VERSION.SdkInt > BuildVersionCodes.Kitkat)
				progress = new ProgressDialog(context, Resource.Style.AppCompatAlertDialogStyle); 
			else 
				progress = new ProgressDialog(context); 
			progress.SetProgressStyle(ProgressDialogStyle.Spinner);
			progress.SetTitle(GetString(Resource.String.pd_title)); 
			progress.SetMessage(GetString(Resource.String.pd_loading));
			progress.Show();

			ThreadPool.QueueUserWorkItem (o => {


				if ( ! Statics.InternetAccess()){
					context.RunOnUiThread(() => {
						progress.Dismiss();
						Statics.GetDialog(context, context.GetString(Resource.String.dialog_title_error), context.GetString(Resource.String.dlg_no_internet), null).Show();
					});
					return;
				}

				// Fills Global.DataReklama as a side effect; the list is rebuilt from that global,
				// not from a return value.
				WebData.GetDataReklama();

				context.RunOnUiThread(() => {
					// Replaces the whole list and redraws every row; the spinner closes only after
					// that.
					mAdapter.items = Helper.ToLocal(Global.DataReklama);
					mAdapter.NotifyDataSetChanged();
					progress.Dismiss();
				});
			});
		}
	}

	public class SpeshalAdapter : RecyclerView.Adapter
	{
		/// <summary>
		/// Public so LoadData can swap it. A null list shows zero rows through ItemCount.
		/// </summary>
		public List<ItemSpeshal> items;
		AppCompatActivity context;

		public SpeshalAdapter(AppCompatActivity context, List<ItemSpeshal> items)
		{
			this.context = context;
			this.items = items;
		}

		public event EventHandler<int> ItemClick;

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			View itemView = LayoutInflater.From (parent.Context).Inflate (Resource.Layout.card_speshal,parent, false);
			var holder = new SpeshalDefaultCardHolder(itemView,OnClick);
			// Wired once a holder: a rebound holder's button opens the item of the row it shows now.
			holder.ButtonMore.Click += (sender, e) => {
				(context as MainActivity).ShowFragment(typeof(FragmentSpeshalDetail), items[holder.Position], null, null);
			};
			return holder;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{ 
			var h = holder as SpeshalDefaultCardHolder;
			h.Title.Text = items[position].Title;
			h.TitleSub.TextFormatted = Android.Text.Html.FromHtml(items[position].TitleSub);
		}

		public override int ItemCount
		{ 
			get { return items != null ? items.Count : 0; }
		}
		/// <summary>
		/// Raises ItemClick with the row position when a whole card is tapped.
		/// </summary>
		void OnClick(int position)
		{
			if (ItemClick != null)
				ItemClick(this, position);
		}
	}

	public class SpeshalDefaultCardHolder : RecyclerView.ViewHolder
	{
		public SpeshalDefaultCardHolder(View itemView, Action<int> listener) : base(itemView)
		{
			Title = itemView.FindViewById<TextView>(Resource.Id.tvTitle);
			TitleSub = itemView.FindViewById<TextView>(Resource.Id.tvTitleSub);
			ButtonMore = itemView.FindViewById<Button>(Resource.Id.butMore);
			// base.Position is read at click time, so a recycled holder reports the row it shows
			// now.
			itemView.Click += (sender, e) => listener(base.Position);
		}
		public TextView Title { get; private set; }
		public TextView TitleSub { get; private set; }
		public Button ButtonMore { get; private set; }
	}
}
