/*
 * Turns the view-type string chosen in the settings list into an ItemSettingsShowType and hands it
 * to SettingsInfoProductAdapter, which fills the list. The constructor stores the context and the
 * type, OnCreateView builds the RecyclerView with that adapter, and OnResume sets the toolbar
 * title for the same type when the host is MainActivity.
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
using Android.Support.Design.Widget;
using Java.Lang;

namespace Velbera.Droid
{
	/// <summary>
	/// Edits which fields are visible for one view type: browse results, search results or product
	/// detail.
	/// </summary>
	public class FragmentSettingsInfoProduct : Fragment
	{
		readonly Android.Support.V7.App.AppCompatActivity context;

		RecyclerView mRecyclerView;
		SettingsInfoProductAdapter mAdapter;
		RecyclerView.LayoutManager mLayoutManager;

		/// <summary>
		/// Set only in the constructor, then read by the adapter in OnCreateView and by the title
		/// switch in OnResume.
		/// </summary>
		ItemSettingsShowType typeview;

		public FragmentSettingsInfoProduct(Android.Support.V7.App.AppCompatActivity context, string typeview)
		{
			this.context = context;
			// An unknown string leaves typeview at the enum's default value.
			switch (typeview)
			{
				case "SettingsBrowerInfo":
					this.typeview = ItemSettingsShowType.SettingsBrowerInfo;
					break;
				case "SettingsInfoProduct":
					this.typeview = ItemSettingsShowType.SettingsInfoProduct;
					break;
				case "SettingsTypeSearch":
					this.typeview = ItemSettingsShowType.SettingsTypeSearch;
					break;
				default:
					break;
			}
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Retaining the instance keeps the context and typeview from the constructor across
			// configuration changes, since the constructor does not run again.
			RetainInstance = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragmentSettingsInfoProduct, container, false);

			mRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);

			mLayoutManager = new LinearLayoutManager(context);
			mRecyclerView.SetLayoutManager(mLayoutManager);

			// The adapter gets only the context and the view type, so it is built fresh each time
			// the view is created.
			mAdapter = new SettingsInfoProductAdapter(context, typeview);

			mAdapter.ItemClick += (object sender, int position) =>
			{
			};

			mRecyclerView.AddItemDecoration(new VerticalSpaceItemDecoration(5));

			mRecyclerView.SetAdapter(mAdapter);

			return view;
		}

		public override void OnResume()
		{
			// GetType() must equal MainActivity exactly, so a subclass of MainActivity gets no
			// title or toolbar update.
			if (context.GetType() == typeof(MainActivity))

			{
				// The titles match the menu strings in FragmentSettings for the same view type.
				switch (typeview)
				{
					case ItemSettingsShowType.SettingsBrowerInfo:
						context.SupportActionBar.Title = GetString(Resource.String.item3);
						break;
					case ItemSettingsShowType.SettingsInfoProduct:
						context.SupportActionBar.Title = GetString(Resource.String.item4);
						break;
					case ItemSettingsShowType.SettingsTypeSearch:
						context.SupportActionBar.Title = GetString(Resource.String.item2);
						break;
					default:
						break;
				}

				((MainActivity)context).ToolbarLoad(typeof(FragmentSettingsInfoProduct));
			}

			base.OnResume();
		}
	}
}
