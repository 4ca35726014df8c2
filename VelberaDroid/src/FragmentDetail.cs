using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;

namespace Velbera.Droid
{
	/// <summary>
	/// The product's card (DetailAdapter) and a button that adds it to or takes it out of the
	/// favourites.
	/// </summary>
	public class FragmentDetail : Fragment
	{
		AppCompatActivity context;

		RecyclerView mRecyclerView;
		DetailAdapter mAdapter;
		Button buttonFavorite;

		ItemProduct Item { get; set; }

		public FragmentDetail(AppCompatActivity context, ItemProduct item)
		{
			this.context = context;
			Item = item;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			RetainInstance = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragmentDetail, container, false);

			mRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
			mRecyclerView.SetLayoutManager(new LinearLayoutManager(context));

			mAdapter = new DetailAdapter(context, Item);

			mRecyclerView.AddItemDecoration(new VerticalSpaceItemDecoration(5));
			mRecyclerView.SetAdapter(mAdapter);

			buttonFavorite = view.FindViewById<Button>(Resource.Id.buttonFavorite);
			// Favourites are matched by Number, so a copy from the favourites list removes the
			// stored product.
			buttonFavorite.Click += (sender, e) =>
			{
				if (Global.ReferenceFavoriteCheck(Item))
				{
					Global.ReferenceFavoriteRemove(Item);
				}
				else
				{
					Global.ReferenceFavoriteAdd(Item);
				}
				DataFile.SaveOnlyFavorite();
				SetButtonText();
			};

			return view;
		}

		public override void OnResume()
		{
			if (context.GetType() == typeof(MainActivity))
			{
				context.SupportActionBar.Title = Item.Title;
				((MainActivity)context).ToolbarLoad(typeof(FragmentDetail));
			}

			// Settings or favourites may have changed while the card was hidden.
			SetButtonText();
			mAdapter.NotifyDataSetChanged();

			base.OnResume();
		}

		void SetButtonText()
		{
			buttonFavorite.Text = GetString(Global.ReferenceFavoriteCheck(Item) ? Resource.String.favorite_remove : Resource.String.favorite_add);
		}
	}
}
