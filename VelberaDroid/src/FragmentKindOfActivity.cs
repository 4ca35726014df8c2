/*
 * Shows the three kind-of-activity choices of the registration form and, under each, the names
 * already picked on ItemUser. Tapping a choice asks the hosting RegistrationActivity to show
 * FragmentKindOfActivityList with the matching global list and a kind index (0, 1 or 2). That list
 * writes its selection back onto the registration user, and this fragment's OnResume reads the
 * three lists again each time it resumes.
 */
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Android.Content.PM;

using Velbera;

namespace Velbera.Droid
{
	public class FragmentKindOfActivity : Fragment
	{
		/// <summary>
		/// The click handlers and the toolbar step cast this to RegistrationActivity, so they
		/// expect that host.
		/// </summary>
		AppCompatActivity context;

		TextView EditTextKindOfActivityLivestock, EditTextKindOfActivityCrop, EditTextKindOfActivityAny;

		public FragmentKindOfActivity(AppCompatActivity context)
		{
			this.context = context;
			Items = Global.Regions;
		}
		/// <summary>
		/// Must be assigned before OnResume runs, because OnResume reads its three lists without
		/// checking ItemUser itself for null.
		/// </summary>
		public ItemUser ItemUser { get; set; }

		List<ItemCheck> Items { get; set; }

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Keeps this instance, with its context and ItemUser, across configuration changes
			// instead of rebuilding it through the constructor.
			RetainInstance = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View v = inflater.Inflate(Resource.Layout.FragmentKindOfActivity, container, false);

			LinearLayout ButtonChoiceOfKindOfActivityLivestock = v.FindViewById<LinearLayout>(Resource.Id.ButtonChoiceOfKindOfActivityLivestock);
			LinearLayout ButtonChoiceOfKindOfActivityCrop = v.FindViewById<LinearLayout>(Resource.Id.ButtonChoiceOfKindOfActivityCrop);
			LinearLayout ButtonChoiceOfKindOfActivityAny = v.FindViewById<LinearLayout>(Resource.Id.ButtonChoiceOfKindOfActivityAny);

			EditTextKindOfActivityLivestock = v.FindViewById<TextView>(Resource.Id.EditTextKindOfActivityLivestock);
			EditTextKindOfActivityCrop = v.FindViewById<TextView>(Resource.Id.EditTextKindOfActivityCrop);
			EditTextKindOfActivityAny = v.FindViewById<TextView>(Resource.Id.EditTextKindOfActivityAny);

			// The last argument selects which ItemUser list FragmentKindOfActivityList writes: 0
			// livestock, 1 crop, 2 any.
			ButtonChoiceOfKindOfActivityLivestock.Click += delegate
			{
				(context as RegistrationActivity).ShowFragment(typeof(FragmentKindOfActivityList), Global.KindOfActivityLivestocks, 0);
			};

			ButtonChoiceOfKindOfActivityCrop.Click += delegate
			{
				(context as RegistrationActivity).ShowFragment(typeof(FragmentKindOfActivityList), Global.KindOfActivityCrops, 1);
			};

			ButtonChoiceOfKindOfActivityAny.Click += delegate
			{
				(context as RegistrationActivity).ShowFragment(typeof(FragmentKindOfActivityList), Global.KindOfActivityAnys, 2);
			};

			return v;
		}

		public override void OnResume()
		{
			// Exact type check: a subclass of RegistrationActivity would skip the title and
			// toolbar update.
			if (context.GetType() == typeof(RegistrationActivity))
			{
				context.SupportActionBar.Title = GetString(Resource.String.activity_registration_descktop_kind_of_activity);
				(context as RegistrationActivity).ToolbarLoad(typeof(FragmentKindOfActivity));
			}

			// A null list shows the "not selected" text, but a list with no selected entries shows
			// an empty string. For entries A (selected), B and C (selected) the text is "A, C".
			if (ItemUser.KindOfActivityLivestock != null)
			{
				EditTextKindOfActivityLivestock.Text = string.Join(", ", ItemUser.KindOfActivityLivestock.Where(x => x.IsSelected).Select(x => x.Name).ToList());
			}
			else
			{
				EditTextKindOfActivityLivestock.Text = context.GetString(Resource.String.activity_registration_descktop_not_select);
			}
			if (ItemUser.KindOfActivityCrop != null)
			{
				EditTextKindOfActivityCrop.Text = string.Join(", ", ItemUser.KindOfActivityCrop.Where(x => x.IsSelected).Select(x => x.Name).ToList());
			}
			else
			{
				EditTextKindOfActivityCrop.Text = context.GetString(Resource.String.activity_registration_descktop_not_select);
			}

			if (ItemUser.KindOfActivityAny != null)
			{
				EditTextKindOfActivityAny.Text = string.Join(", ", ItemUser.KindOfActivityAny.Where(x => x.IsSelected).Select(x => x.Name).ToList());
			}
			else
			{
				EditTextKindOfActivityAny.Text = context.GetString(Resource.String.activity_registration_descktop_not_select);
			}
			base.OnResume();
		}
	}
}
