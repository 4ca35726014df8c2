/*
 * Shows the favorite products as a list and opens a product's detail screen when it is tapped. The
 * list is built from Global.ReferenceFavorite, wrapping each entry in a new ItemProduct. OnResume
 * rebuilds the list so changes made elsewhere show up when the screen returns. The click handler
 * reads Items, which is the same list the adapter holds.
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
using System.Linq;
using Java.Util;

namespace Velbera.Droid
{
	public class FragmentFavorite : Fragment
	{
		AppCompatActivity context;

		RecyclerView mRecyclerView;
		ReferenceAdapter mAdapter;
		RecyclerView.LayoutManager mLayoutManager;

		List<ItemProduct> Items { get; set; }

		public FragmentFavorite(AppCompatActivity context)
		{
			this.context = context;

			// A missing global favorites list is created empty so the Select below never runs on
			// null.
			if (Global.ReferenceFavorite == null)
				Global.ReferenceFavorite = new List<ItemProduct>();

			Items = Global.ReferenceFavorite.Select(x => new ItemProduct(x)).ToList();

			if (Items == null)
				Items = new List<ItemProduct>();
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			RetainInstance = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragmentFavorite, container, false);

			mRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);

			mLayoutManager = new LinearLayoutManager(context);
			mRecyclerView.SetLayoutManager(mLayoutManager);

			mAdapter = new ReferenceAdapter(context, Items);
			// The adapter is told it is showing favorites.
			mAdapter.IsFavorite = true;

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
				context.SupportActionBar.Title = GetString(Resource.String.menu_fav);
				((MainActivity)context).ToolbarLoad(typeof(FragmentFavorite));
			}

			// Items and the adapter list are replaced together so taps keep indexing the rows that
			// are shown.
			mAdapter.Items = Items = Global.ReferenceFavorite.Select(x => new ItemProduct(x)).ToList();
			mAdapter.NotifyDataSetChanged();

			base.OnResume();
		}
	}
}
