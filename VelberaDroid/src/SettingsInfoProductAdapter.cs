/*
 * Lists on/off switches for the cells of one settings group, chosen by ItemSettingsShowType, and
 * saves each change at once. Rows are read live from Global.Settings.SettingsShows through the
 * items property, so the adapter keeps no copy and sees settings that were replaced. Each toggle
 * writes IsShow on the cell and calls DataFile.SaveOnlySettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Graphics;
using Android.Content;

namespace Velbera.Droid
{
	public class SettingsInfoProductAdapter : RecyclerView.Adapter
	{
		AppCompatActivity context;
		ItemSettingsShowType typeview;

		public SettingsInfoProductAdapter(AppCompatActivity context, ItemSettingsShowType typeview)
		{
			this.context = context;
			this.typeview = typeview;
			// Creates empty settings if none are loaded, so the items property can read
			// Global.Settings without a null check.
			if (Global.Settings == null) {
				Global.Settings = new ItemSettings ();
			}
		}

		List<ItemSettingsShowCell> items
		{
			get { 
				// Null when there is no group list or no group matches typeview; ItemCount then
				// reports 0 rows.
				return Global.Settings.SettingsShows?.FirstOrDefault (x => x.TypeView == typeview)?.Items;
			}
		}

		public event EventHandler<int> ItemClick;

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			View itemView = LayoutInflater.From (parent.Context).Inflate (Resource.Layout.card_setting_swipch,parent, false);
			var holder = new DefaultSwitchHolder(itemView,OnClick);
			// Wired once a holder: a rebound holder's switch changes the item of the row it shows now.
			holder.Switch.CheckedChange += (sender, e) => {
				items.ElementAt (holder.Position).IsShow = e.IsChecked;
				DataFile.SaveOnlySettings();
			};
			return holder;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{ 
			var h = holder as DefaultSwitchHolder;
			var item = items.ElementAt (position);
			h.Title.Text = item.Name;
			h.Switch.Checked = item.IsShow;
		}
			
		public override int ItemCount
		{ 
			get { return items != null ? items.Count : 0; }
		}
		void OnClick(int position)
		{
			if (ItemClick != null)
				ItemClick(this, position);
		}
	}


	public class DefaultSwitchHolder : RecyclerView.ViewHolder
	{
		public DefaultSwitchHolder(View itemView, Action<int> listener) : base(itemView)
		{
			Title = itemView.FindViewById<TextView>(Resource.Id.tvTitle);
			Switch = itemView.FindViewById<SwitchCompat> (Resource.Id.swSetting);
			// A row tap reports the holder's position at click time to the adapter, which raises
			// ItemClick.
			itemView.Click += (sender, e) => listener(base.Position);
		}
		public TextView Title { get; private set; }
		public SwitchCompat Switch { get; private set; }
	}
}
