/*
 * Shows one ItemSpeshal on its own screen: Title as plain text and TitleSub rendered from HTML
 * with Html.FromHtml. The item arrives through the constructor from MainActivity.ShowFragment.
 * When the host is MainActivity, OnResume sets the detail action-bar title and hides the search
 * item through ToolbarLoad.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using Android.Support.V7.App;

namespace Velbera.Droid
{
	public class FragmentSpeshalDetail : Fragment
	{
		AppCompatActivity context;
		ItemSpeshal Item { get; set; }

		public FragmentSpeshalDetail(AppCompatActivity context, ItemSpeshal item)
		{
			this.context = context;
			Item = item;
		}


		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);  
			// Retains the instance, so Item, which only the constructor sets, stays set when the
			// activity is re-created.
			RetainInstance = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.speshaldetail, container, false);
			var Title = view.FindViewById<TextView> (Resource.Id.tvTitle);
			var TitleSub = view.FindViewById<TextView> (Resource.Id.tVTitleSub);
			Title.Text = Item.Title;
			TitleSub.TextFormatted = Android.Text.Html.FromHtml(Item.TitleSub);
			return view;
		}

		public override void OnResume()
		{
			if (context.GetType () == typeof(MainActivity)) {
				context.SupportActionBar.Title = GetString (Resource.String.speshal_detail_actionbar_title);
				(context as MainActivity).ToolbarLoad (GetType ());
			}
			base.OnResume();
		}
	}
}
