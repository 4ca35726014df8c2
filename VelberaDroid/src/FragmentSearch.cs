using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using System;
using Android.Support.V7.App;
using System.Collections.Generic;
using System.Linq;

namespace Velbera.Droid
{
	/// <summary>
	/// Products of Global.ReferenceNormals in the volume (when given), whose title contains the
	/// query (when given), and that meet every filter holding a value.
	/// </summary>
	public class FragmentSearch : Fragment
	{
		AppCompatActivity context;

		RecyclerView mRecyclerView;
		ReferenceAdapter mAdapter;

		// MainActivity reads this, so a search typed on this screen stays in the volume.
		public ItemVolume currentItemVolume;

		string Query { get; set; }
		List<ItemFilter> ItemFilters { get; set; }
		List<ItemProduct> Items { get; set; }

		public FragmentSearch(AppCompatActivity context, ItemVolume itemVolume, string query, List<ItemFilter> itemFilters)
		{
			this.context = context;
			currentItemVolume = itemVolume;
			Query = query;
			ItemFilters = itemFilters;

			var text = (query ?? string.Empty).Trim().ToLower();

			Items = (Global.ReferenceNormals ?? new List<ItemProduct>())
				.Where(x => itemVolume == null || (x.SubTitle ?? string.Empty).Trim().ToLower() == (itemVolume.SubTitle ?? string.Empty).Trim().ToLower())
				.Where(x => text.Length == 0 || (x.Title ?? string.Empty).ToLower().Contains(text))
				.Where(x => itemFilters == null || itemFilters.All(y => IsMatch(x, y)))
				.ToList();
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			RetainInstance = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.recyclerview, container, false);

			mRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.mListView);
			mRecyclerView.SetLayoutManager(new LinearLayoutManager(context));

			mAdapter = new ReferenceAdapter(context, Items);
			// A query or the filter screen makes these search results; a bare volume is browsing.
			if (!string.IsNullOrEmpty(Query) || ItemFilters != null)
				mAdapter.TypeView = ItemSettingsShowType.SettingsTypeSearch;

			mAdapter.ItemClick += (sender, position) =>
			{
				((MainActivity)context).ShowFragment(typeof(FragmentDetail), Items[position]);
			};

			mRecyclerView.AddItemDecoration(new VerticalSpaceItemDecoration(5));
			mRecyclerView.SetAdapter(mAdapter);

			return view;
		}

		public override void OnResume()
		{
			if (context.GetType() == typeof(MainActivity))
			{
				if (currentItemVolume != null)
					context.SupportActionBar.Title = string.Format("{0} {1}", currentItemVolume.Title, (currentItemVolume.SubTitle ?? string.Empty).UppercaseFirst());
				else if (!string.IsNullOrEmpty(Query))
					context.SupportActionBar.Title = Query;
				else
					context.SupportActionBar.Title = GetString(Resource.String.Filters);

				((MainActivity)context).ToolbarLoad(typeof(FragmentSearch));
			}

			// Settings and favourites may have changed on other screens.
			mAdapter.NotifyDataSetChanged();

			base.OnResume();
		}

		// A filter without a value lets every product through; a product lacking the field fails.
		static bool IsMatch(ItemProduct product, ItemFilter filter)
		{
			if (string.IsNullOrEmpty(filter.Value) || string.IsNullOrEmpty(filter.Type))
				return true;

			string value;
			if (product.Info == null || !product.Info.TryGetValue(filter.Type, out value) || string.IsNullOrEmpty(value))
				return false;

			switch (filter.TypeEdit)
			{
			case ItemFilterType.Combox:
			case ItemFilterType.EditText:
				return value.ToLower().Contains(filter.Value.ToLower());
			case ItemFilterType.ComboxWithVal:
				// The filter holds an option's text (first letter raised); the product its val.
				var field = ReferenceAdapter.GetField(filter.Type);
				if (field == null || field.Options == null || field.Options.Option == null)
					return false;
				return field.Options.Option.Any(x => x.Val == value && x.Text != null && x.Text.ToLower() == filter.Value.ToLower());
			case ItemFilterType.Date:
				DateTime date;
				return DateTime.TryParse(value, out date) && date.Date == DateTime.Parse(filter.Value).Date;
			default:
				return true;
			}
		}
	}
}
