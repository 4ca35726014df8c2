using System.Collections.Generic;

using Android.Graphics;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using Velbera;

namespace Velbera.Droid
{
	/// <summary>
	/// Checklist adapter; ticks are read from ItemCheck.IsSelected, so callers change that flag and
	/// then notify.
	/// </summary>
	public class CheckAdapter : RecyclerView.Adapter
	{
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
            // Every row uses the region row layout, whatever the list holds.
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ItemRegionNormal, parent, false);
            RegionNormalHolder vh = new RegionNormalHolder(itemView, OnClick);
            return vh;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			RegionNormalHolder vhh = holder as RegionNormalHolder;

            vhh.Title.Text = Items[position].Name;
            // Invisible rather than Gone, so the row keeps its width whether ticked or not.
            vhh.Check.Visibility = Items[position].IsSelected ? ViewStates.Visible : ViewStates.Invisible;
		}

		public override int ItemCount
		{
            // A null list is treated as empty instead of failing.
            get { return Items != null ? Items.Count : 0; }
		}

		void OnClick(int position)
		{
			// Clicks with no subscriber are dropped.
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

            // Position is read when clicked, not when bound, so a recycled holder reports its
            // current row.
            itemView.Click += (sender, e) => listener(base.Position);
        }
	}
}
