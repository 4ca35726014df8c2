/*
 * Shows the local help page apps.htm from DataFile.path in a WebView and sets the action bar title
 * when it is hosted by MainActivity. If the file is absent, no page is loaded and the WebView
 * stays empty.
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
using Android.Webkit;
using Android.Net;
using System.IO;

namespace Velbera.Droid
{
	public class FragmentInfoHelp : Fragment
	{
		AppCompatActivity context;

		public FragmentInfoHelp(AppCompatActivity context)
		{
			this.context = context;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// The fragment and its stored activity survive configuration changes.
			RetainInstance = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragmentInfoHelp, container, false);

			var webview = view.FindViewById<WebView>(Resource.Id.webView);
			var pathFile = Path.Combine(DataFile.path, "apps.htm");
			if (DataFile.FileExists(pathFile))
			{
				webview.LoadUrl("file://" + pathFile);
			}

			return view;
		}

		public override void OnResume()
		{
			if (context.GetType() == typeof(MainActivity))
			{
				context.SupportActionBar.Title = GetString(Resource.String.menu_help2);
				((MainActivity)context).ToolbarLoad(typeof(FragmentInfoHelp));
			}

			base.OnResume();
		}
	}
}
