using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Support.V7.App;
using System.Collections.Generic;
using System.Linq;

namespace Velbera.Droid
{
	/// <summary>
	/// First screen of MainActivity: one row per volume; a row opens the volume's products.
	/// </summary>
	public class FragmentMain : Fragment
	{
		AppCompatActivity context;

		RecyclerView mRecyclerView;
		DefaultAdapter mAdapter;

		public FragmentMain(AppCompatActivity context)
		{
			this.context = context;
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

			mAdapter = new DefaultAdapter(context, GetItems());

			// Positions index Global.Volumes, which GetItems keeps in the same order.
			mAdapter.ItemClick += (sender, position) =>
			{
				((MainActivity)context).ShowFragment(typeof(FragmentSearch), Global.Volumes[position]);
			};

			mRecyclerView.AddItemDecoration(new VerticalSpaceItemDecoration(5));
			mRecyclerView.SetAdapter(mAdapter);

			return view;
		}

		public override void OnResume()
		{
			if (context.GetType() == typeof(MainActivity))
			{
				context.SupportActionBar.Title = GetString(Resource.String.menu_main_title);
				((MainActivity)context).ToolbarLoad(typeof(FragmentMain));
			}

			// A full reload replaces Global.Volumes, so the rows are rebuilt on every resume.
			mAdapter.Items = GetItems();
			mAdapter.NotifyDataSetChanged();

			base.OnResume();
		}

		static List<string> GetItems()
		{
			if (Global.Volumes == null)
				return new List<string>();

			return Global.Volumes.Select(x => string.Format("{0} {1}", x.Title, (x.SubTitle ?? string.Empty).UppercaseFirst())).ToList();
		}
	}
}
