/*
 * Wraps the drawer toggle so that open, close and slide events reach the base behaviour only while
 * the drawer view's Tag holds the Normal state. With any other int value the events are dropped
 * and the toggle stays as it is.
 */
using Android.Views;
using Android.Support.V4.Widget;
using Android.Support.V7.App;

namespace Velbera.Droid
{
	public class MyActionBarDrawerToggle : ActionBarDrawerToggle
	{
		private AppCompatActivity mHostActivity;
		private int mOpenedResource;
		private int mClosedResource;

		public MyActionBarDrawerToggle(AppCompatActivity host, DrawerLayout drawerLayout, int openedResource, int closedResource) : 
		  base(host, drawerLayout, openedResource, closedResource)
		{
			mHostActivity = host;
			mOpenedResource = openedResource;
			mClosedResource = closedResource;
		}

		public override void OnDrawerOpened(View drawerView)
		{
			// MainActivity sets Tag to (int)ElementsState.Normal; a null or other type makes this
			// cast throw.
			var state=(int)drawerView.Tag;
			// Normal is the enum's only member, with value 0, so any other tag value skips the
			// base call.
			if (state == (int)ElementsState.Normal)
				base.OnDrawerOpened (drawerView);
		}

		public override void OnDrawerClosed(View drawerView)
		{
			var state=(int)drawerView.Tag;
			if (state == (int)ElementsState.Normal)
				base.OnDrawerClosed (drawerView);
		}

		public override void OnDrawerSlide(View drawerView, float slideOffset)
		{
			var state=(int)drawerView.Tag;
			if (state == (int)ElementsState.Normal )
			base.OnDrawerSlide (drawerView, slideOffset);
		}
	}

	public enum ElementsState
	{
		Normal
	}
}
