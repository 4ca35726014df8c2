/*
 * Shows one checklist in a RecyclerView and toggles its entries on tap. CheckAdapter binds each
 * ItemCheck to a RegionNormalHolder row and shows the check image only for selected entries. The
 * holder forwards a click with its position to the adapter's ItemClick event. The fragment handles
 * that event by flipping IsSelected, storing the list on the registration user and redrawing the
 * rows.
 */
using System.Collections.Generic;

using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using Velbera;

namespace Velbera.Droid
{
	/// <summary>
	/// Checklist of one kind of activity (0 livestock, 1 crop, 2 any); a tap toggles the row and
	/// hands the list to the registration form's user, so FragmentKindOfActivity shows the picks.
	/// </summary>
	public class FragmentKindOfActivityList : Fragment
	{
		AppCompatActivity context;

		RecyclerView mRecyclerView;
		CheckAdapter mAdapter;

		List<ItemCheck> Items { get; set; }

		/// <summary>
		/// Picks the ItemUser list and the title: 0 and 1 have their own branches, and any other
		/// value is treated like 2.
		/// </summary>
		int Kind { get; set; }

		public FragmentKindOfActivityList(AppCompatActivity context, List<ItemCheck> items, int kind)
		{
			this.context = context;
			Items = items;
			Kind = kind;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Retains the instance so Items and Kind, which come only from the constructor,
			// survive configuration changes.
			RetainInstance = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View v = inflater.Inflate(Resource.Layout.recyclerview, container, false);

			mRecyclerView = v.FindViewById<RecyclerView>(Resource.Id.mListView);
			mRecyclerView.SetLayoutManager(new LinearLayoutManager(context));

			mAdapter = new CheckAdapter(context, Items);

			mAdapter.ItemClick += (sender, position) =>
			{
				// Flips the entry in place, so the same list object carries the new state.
				Items[position].IsSelected = !Items[position].IsSelected;

				// The whole list reference is handed to the user, not only the selected entries;
				// FragmentKindOfActivity filters by IsSelected when it shows them.
				var itemUser = (context as RegistrationActivity).ItemUser;
				switch (Kind)
				{
					case 0:
						itemUser.KindOfActivityLivestock = Items;
						break;
					case 1:
						itemUser.KindOfActivityCrop = Items;
						break;
					default:
						itemUser.KindOfActivityAny = Items;
						break;
				}

				// Rebinds every row so each check image matches its flag.
				mAdapter.NotifyDataSetChanged();
			};

			mRecyclerView.AddItemDecoration(new VerticalSpaceItemDecoration(5));
			mRecyclerView.SetAdapter(mAdapter);

			return v;
		}

		public override void OnResume()
		{
			if (context.GetType() == typeof(RegistrationActivity))
			{
				// The chained conditional mirrors the switch: 0 livestock, 1 crop, and any other
				// value the "any" title.
				context.SupportActionBar.Title = GetString(Kind == 0 ? Resource.String.kind_livestock : Kind == 1 ? Resource.String.kind_crop : Resource.String.kind_any);
				(context as RegistrationActivity).ToolbarLoad(typeof(FragmentKindOfActivityList));
			}
			base.OnResume();
		}
	}

	public class CheckAdapter : RecyclerView.Adapter
	{
		/// <summary>
		/// Public so a caller can swap the list; ItemCount treats null as empty.
		/// </summary>
		public List<ItemCheck> Items;

		Android.Support.V7.App.AppCompatActivity context;

		public CheckAdapter(Android.Support.V7.App.AppCompatActivity context, List<ItemCheck> items)
		{
			this.context = context;
			Items = items;
		}

		public event System.EventHandler<int> ItemClick;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ItemRegionNormal, parent, false);
            // Passes OnClick so every holder reports taps back through this adapter's ItemClick
            // event.
            return new RegionNormalHolder(itemView, OnClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			RegionNormalHolder regionHolder = holder as RegionNormalHolder;

            regionHolder.Title.Text = Items[position].Name;
            // Invisible rather than Gone keeps the image's space in the row layout whether or not
            // the entry is checked.
            regionHolder.Check.Visibility = Items[position].IsSelected ? ViewStates.Visible : ViewStates.Invisible;
		}

		public override int ItemCount
		{
            get { return Items != null ? Items.Count : 0; }
		}

		void OnClick(int position)
		{
			// Taps made before any handler is attached are dropped.
			if (ItemClick != null)
				ItemClick(this, position);
		}
	}

    public class RegionNormalHolder : RecyclerView.ViewHolder
    {
        public TextView Title { get; private set; }
        public ImageView Check { get; set; }

        public RegionNormalHolder(View itemView, System.Action<int> listener) : base(itemView)
        {
            Title = itemView.FindViewById<TextView>(Resource.Id.ItemNormalText1);
            Check = itemView.FindViewById<ImageView>(Resource.Id.ItemRegionNormalCheck);

            // Position is read at click time, so a recycled row reports the index it is bound to
            // now.
            itemView.Click += (sender, e) => listener(base.Position);
        }
	}
}
