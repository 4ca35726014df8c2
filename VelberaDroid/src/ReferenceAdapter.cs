using System;
using System.Collections.Generic;
using System.Linq;

using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;

namespace Velbera.Droid
{
	/// <summary>
	/// One card per product: its title, the fields switched on for TypeView as "Name: value"
	/// lines (codes shown as their option texts, as DetailAdapter does), and a favourite mark.
	/// </summary>
	public class ReferenceAdapter : RecyclerView.Adapter
	{
		AppCompatActivity context;

		public List<ItemProduct> Items;

		// Every row is a favourite: the mark shows without checking the favourites.
		public bool IsFavorite;

		// SettingsBrowerInfo for a volume and the favourites, SettingsTypeSearch for results.
		public ItemSettingsShowType TypeView = ItemSettingsShowType.SettingsBrowerInfo;

		public ReferenceAdapter(AppCompatActivity context, List<ItemProduct> items)
		{
			this.context = context;
			Items = items;

			if (Global.Settings == null)
			{
				Global.Settings = new ItemSettings();
			}

			if (Global.Settings.SettingsShows == null)
			{
				Global.Settings.SettingsShows = new List<ItemSettingsShow>();
			}
		}

		public event EventHandler<int> ItemClick;

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var itemView = LayoutInflater.From(parent.Context).
						Inflate(Resource.Layout.cardReference, parent, false);

			return new ReferenceHolder(itemView, OnClick);
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var h = holder as ReferenceHolder;
			var item = Items[position];

			h.Title.Text = item.Title;

			var info = GetInfo(item);
			h.TitleSub.Text = info;
			h.TitleSub.Visibility = string.IsNullOrEmpty(info) ? ViewStates.Gone : ViewStates.Visible;

			h.Favorite.Visibility = IsFavorite || Global.ReferenceFavoriteCheck(item) ? ViewStates.Visible : ViewStates.Gone;
		}

		public override int ItemCount => Items != null ? Items.Count : 0;

		void OnClick(int position)
		{
			if (ItemClick != null)
			{
				ItemClick(this, position);
			}
		}

		// The switched-on, filled fields in item.Info order; pictures and pages are left to the card.
		string GetInfo(ItemProduct item)
		{
			var itemShow = Global.Settings.SettingsShows.FirstOrDefault(x => x.TypeView == TypeView);
			if (itemShow == null || itemShow.Items == null || item.Info == null)
			{
				return string.Empty;
			}

			var keys = itemShow.Items.Where(y => y.IsShow).Select(y => y.groupType).ToList();

			return string.Join("\n", item.Info
				.Where(x => keys.Contains(x.Key) && !string.IsNullOrWhiteSpace(x.Value))
				.Where(x => x.Key != "reklama" && x.Key != "id" && x.Key != "urlpic" && x.Key != "urlhtml" && x.Key != "urlhtml2")
				.Select(x => string.Format("{0}: {1}", GetField(x.Key) != null ? GetField(x.Key).Name : x.Key, GetValue(x.Key, x.Value))));
		}

		internal static ItemDataSettingField GetField(string key)
		{
			if (Global.DataBaseSettings == null || Global.DataBaseSettings.Fields == null || Global.DataBaseSettings.Fields.Field == null)
			{
				return null;
			}
			return Global.DataBaseSettings.Fields.Field.FirstOrDefault(x => x.Id == key);
		}

		// "new", "vendor" and "resolution" hold a code: its option's text shows, or nothing.
		static string GetValue(string key, string value)
		{
			if (key == "new" || key == "vendor" || key == "resolution")
			{
				var field = GetField(key);
				var option = field != null && field.Options != null && field.Options.Option != null ? field.Options.Option.FirstOrDefault(x => x.Val == value) : null;
				return option != null && option.Text != null ? option.Text.UppercaseFirst() : string.Empty;
			}
			return value.UppercaseFirst();
		}
	}

	public class ReferenceHolder : RecyclerView.ViewHolder
	{
		public TextView Title { get; private set; }

		public TextView TitleSub { get; private set; }

		public TextView Favorite { get; private set; }

		public ReferenceHolder(View itemView, Action<int> listener) : base(itemView)
		{
			Title = itemView.FindViewById<TextView>(Resource.Id.title);
			TitleSub = itemView.FindViewById<TextView>(Resource.Id.titlesub);
			Favorite = itemView.FindViewById<TextView>(Resource.Id.favoriteMark);

			itemView.Click += (sender, e) => listener(Position);
		}
	}
}
