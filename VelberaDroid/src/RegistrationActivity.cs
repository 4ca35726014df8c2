/*
 * Collects a name, e-mail, password, region and kinds of activity, then posts a registration on a
 * pool thread and, only when the server answers 1, stores the user in Global.Settings and
 * finishes. At start LoadData calls WebData.GetProfileData on a pool thread. The region button
 * depends on Global.Regions and shows an error while it is null. The kind-of-activity screens are
 * fragments added into registration_activity_frame_layout with the back stack; they fill the
 * shared ItemUser. When the stack empties, BackStackChanged restores the toolbar and redraws the
 * form; background results reach the views only through RunOnUiThread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace Velbera.Droid
{
	/// <summary>
	/// Registration form: name, e-mail, password, region and kinds of activity. The kind screens are
	/// fragments added over the form in the same frame, with the back stack.
	/// </summary>
	[Activity (Label = "@string/app_name", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait )]
	public class RegistrationActivity : AppCompatActivity
	{
		/// <summary>
		/// Set just before a pop from up or back, so the next BackStackChanged calls OnResume on
		/// the fragment the pop uncovers (letting it reset its title and toolbar), and is then
		/// cleared.
		/// </summary>
		bool FragmentUpdateByPop = false;

		TextView textRegion, textKindOfActivity;

		// The form's user; FragmentKindOfActivity and FragmentKindOfActivityList read and fill it.
		public ItemUser ItemUser { get; set; }

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.activity_registration);

			SetSupportActionBar (FindViewById<Android.Support.V7.Widget.Toolbar> (Resource.Id.registration_activity_toolbar));
			SupportActionBar.SetHomeButtonEnabled (true);

			// One instance per OnCreate; ShowFragment hands this same object to
			// FragmentKindOfActivity, so picks made there show up here.
			ItemUser = new ItemUser ();

			var editTextName = FindViewById<EditText> (Resource.Id.regName);
			var editTextEmail = FindViewById<EditText> (Resource.Id.regEmail);
			var editTextPassword = FindViewById<EditText> (Resource.Id.regPassword);
			var buttonRegion = FindViewById<Button> (Resource.Id.regRegion);
			var buttonKindOfActivity = FindViewById<Button> (Resource.Id.regKindOfActivity);
			var buttonRegistration = FindViewById<Button> (Resource.Id.regButton);
			textRegion = FindViewById<TextView> (Resource.Id.regRegionText);
			textKindOfActivity = FindViewById<TextView> (Resource.Id.regKindOfActivityText);

			// The dialog's rows are Global.Regions names in list order, so e2.Position indexes
			// Global.Regions directly.
			buttonRegion.Click += (sender, e) => {
				if (Global.Regions == null) {
					Statics.GetDialog(this, GetString(Resource.String.dialog_title_error), GetString(Resource.String.dlg_reg_profile_error), null).Show();
					return;
				}
				var builder = new AlertDialog.Builder(this, Resource.Style.DialogTheme);
				var listView = new ListView(this);
				listView.Adapter = new AlertListViewAdapter(this, Global.Regions.Select(x => x.Name).ToList());
				builder.SetTitle(GetString(Resource.String.reg_region));
				builder.SetView(listView);
				// An empty handler: Cancel only closes the dialog.
				builder.SetNegativeButton(Resource.String.Cancel, (sender2, e2) => { });
				var dialog = builder.Create();
				// The dialog is created before this handler is attached so the handler can dismiss
				// it once a region is picked.
				listView.ItemClick += (sender2, e2) => {
					ItemUser.Region = Global.Regions[e2.Position];
					UpdateForm();
					dialog.Dismiss();
				};
				dialog.Show();
			};

			buttonKindOfActivity.Click += (sender, e) => {
				ShowFragment(typeof(FragmentKindOfActivity));
			};

			// E-mail must have at least 2 characters and the password at least 5 (so "1234" is
			// refused); each failure shows an info dialog and returns before any progress dialog
			// appears.
			buttonRegistration.Click += (sender, e) => {
				if (editTextEmail.Text.Length < 2)
				{
					Statics.GetDialog(this, GetString( Resource.String.dialog_title_info), GetString(Resource.String.dlg_auth_login), null).Show();
					return;
				}
				if (editTextPassword.Text.Length < 5) 
				{
					Statics.GetDialog(this, GetString( Resource.String.dialog_title_info) , GetString(Resource.String.dlg_auth_password) , null).Show ();
					return;
				}

				// Created here on the UI thread; every branch of the worker dismisses it through
				// RunOnUiThread.
				var progress = ShowProgress(Resource.String.pd_registration);

				// The texts are read on the UI thread, and the worker uses only these copies.
				var Name = editTextName.Text;
				var Email = editTextEmail.Text;
				var Password = editTextPassword.Text;

				// Keyed by the form's question ids: 0 the region, 1 to 3 the kinds of activity.
				var answers = new Dictionary<string, string> {
					{ "0", ItemUser.Region != null ? ItemUser.Region.Number.ToString() : string.Empty },
					{ "1", GetNumbers(ItemUser.KindOfActivityLivestock) },
					{ "2", GetNumbers(ItemUser.KindOfActivityCrop) },
					{ "3", GetNumbers(ItemUser.KindOfActivityAny) }
				};

				// Without internet only the error shows; otherwise the password is sent as its MD5
				// hash, and a null result or any value but 1 shows dlg_reg_error and leaves the
				// form open.
				ThreadPool.QueueUserWorkItem (o => {

					if ( ! Statics.InternetAccess()){
						RunOnUiThread(() => {
							progress.Dismiss();
							Statics.GetDialog(this, GetString(Resource.String.dialog_title_error), GetString(Resource.String.dlg_no_internet), null).Show();
						});
						return;
					}

					var res = WebData.PostRegistration(Email, Statics.CreateMD5(Password), Name, answers);
					RunOnUiThread(() => {
						progress.Dismiss();
						if (res.HasValue && res.Value == 1)
						{
							// Only Name and Email are set here; Region and the kind lists are
							// already in ItemUser from the form.
							ItemUser.Name = Name;
							ItemUser.Email = Email;
							if (Global.Settings == null)
							{
								Global.Settings = new ItemSettings();
							}
							Global.Settings.User = ItemUser;
							Toast.MakeText (this, GetString (Resource.String.dlg_reg_success), ToastLength.Long).Show();
							Finish();
						}
						else 
						{
							Statics.GetDialog(this, GetString( Resource.String.dialog_title_error), GetString(Resource.String.dlg_reg_error), null).Show();
						}
					});
				});
			};

			// Runs after every push and pop, including the push done by ShowFragment.
			FragmentManager.BackStackChanged += (sender, e) => {
				if (FragmentUpdateByPop) {
					var fragment = FragmentManager.FindFragmentById (Resource.Id.registration_activity_frame_layout);
					if (fragment != null)
						fragment.OnResume ();
					FragmentUpdateByPop = false;
				}
				// Back on the form itself: its title and the picks made in the fragments.
				if (FragmentManager.BackStackEntryCount == 0) {
					ToolbarLoad (typeof(RegistrationActivity));
					UpdateForm ();
				}
			};

			// The form is drawn before LoadData, so it shows the "not selected" texts while the
			// data loads.
			ToolbarLoad (typeof(RegistrationActivity));
			UpdateForm ();
			LoadData ();
		}

		/// <summary>
		/// Above KitKat the dialog takes AppCompatAlertDialogStyle; on KitKat and lower it is
		/// plain. It is already showing when returned, and the caller must dismiss it.
		/// </summary>
		ProgressDialog ShowProgress(int message)
		{
			ProgressDialog progress;
			if (Build.VERSION.SdkInt > BuildVersionCodes.Kitkat)
				progress = new ProgressDialog(this, Resource.Style.AppCompatAlertDialogStyle); 
			else 
				progress = new ProgressDialog(this); 
			progress.SetProgressStyle(ProgressDialogStyle.Spinner);
			progress.SetTitle(GetString(Resource.String.pd_title)); 
			progress.SetMessage(GetString(message));
			progress.Show();
			return progress;
		}

		/// <summary>
		/// Loads the form's options (regions and kinds of activity) on a pool thread.
		/// </summary>
		void LoadData()
		{
			var progress = ShowProgress(Resource.String.pd_loading);

			// Like the registration worker: no internet gives that error, and a false result gives
			// dlg_reg_profile_error; on success nothing more is shown.
			ThreadPool.QueueUserWorkItem (o => {
				if ( ! Statics.InternetAccess()){
					RunOnUiThread(() => {
						progress.Dismiss();
						Statics.GetDialog(this, GetString(Resource.String.dialog_title_error), GetString(Resource.String.dlg_no_internet), null).Show();
					});
					return;
				}

				var res = WebData.GetProfileData();
				RunOnUiThread(() => {
					progress.Dismiss();
					if (!res)
						Statics.GetDialog(this, GetString(Resource.String.dialog_title_error), GetString(Resource.String.dlg_reg_profile_error), null).Show();
				});
			});
		}

		void UpdateForm()
		{
			textRegion.Text = ItemUser.Region != null ? ItemUser.Region.Name : GetString(Resource.String.activity_registration_descktop_not_select);

			// Null lists are skipped; selected names follow the order livestock, crop, any, so two
			// picks "A" and "B" read "A, B".
			var picks = new[] { ItemUser.KindOfActivityLivestock, ItemUser.KindOfActivityCrop, ItemUser.KindOfActivityAny }
				.Where(x => x != null).SelectMany(x => x.Where(y => y.IsSelected).Select(y => y.Name)).ToList();
			textKindOfActivity.Text = picks.Count > 0 ? string.Join(", ", picks) : GetString(Resource.String.activity_registration_descktop_not_select);
		}

		/// <summary>
		/// Numbers of the selected items, comma-joined: picks numbered 3 and 7 give "3,7"; a null
		/// list or no picks give an empty string.
		/// </summary>
		static string GetNumbers(List<ItemCheck> items)
		{
			return items != null ? string.Join(",", items.Where(x => x.IsSelected).Select(x => x.Number)) : string.Empty;
		}

		/// <summary>
		/// Add rather than Replace keeps the form under the fragment, and AddToBackStack lets back
		/// and up remove it.
		/// </summary>
		void ShowFragment(Fragment fragment)
		{
			var fragmentTx = FragmentManager.BeginTransaction ();
			fragmentTx.SetTransition(FragmentTransit.FragmentFade);
			fragmentTx.Add(Resource.Id.registration_activity_frame_layout, fragment);
			fragmentTx.AddToBackStack (null);
			fragmentTx.Commit();
		}

		/// <summary>
		/// Dispatch is by type name; for FragmentKindOfActivityList, data must be the list and
		/// data2 a boxed int. Other names do nothing.
		/// </summary>
		public void ShowFragment(Type fragmentType, object data = null, object data2 = null)
		{
			switch (fragmentType.Name)
			{
			case "FragmentKindOfActivity":
				ShowFragment(new FragmentKindOfActivity(this) { ItemUser = ItemUser });
				break;
			case "FragmentKindOfActivityList":
				ShowFragment(new FragmentKindOfActivityList(this, data as List<ItemCheck>, (int)data2));
				break;
			default:
				break;
			}
		}

		// The up arrow shows over the fragments; the form itself has the registration title.
		public void ToolbarLoad(Type fragmentType)
		{
			switch (fragmentType.Name)
			{
			case "FragmentKindOfActivity":
			case "FragmentKindOfActivityList":
				SupportActionBar.SetDisplayHomeAsUpEnabled (true);
				break;
			default:
				SupportActionBar.SetDisplayHomeAsUpEnabled (false);
				SupportActionBar.Title = GetString (Resource.String.registration_title);
				break;
			}
		}

		/// <summary>
		/// Up pops one fragment when any is stacked and is consumed even on the bare form, where
		/// ToolbarLoad hides the arrow.
		/// </summary>
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId)
			{
			case Android.Resource.Id.Home:
				if (FragmentManager.BackStackEntryCount > 0)
				{
					FragmentUpdateByPop = true;
					FragmentManager.PopBackStack ();
				}
				return true;
			}
			return base.OnOptionsItemSelected (item);
		}

		/// <summary>
		/// Back first pops a fragment; only on the bare form does the default back close the
		/// activity.
		/// </summary>
		public override void OnBackPressed()
		{
			if (FragmentManager.BackStackEntryCount > 0)
			{
				FragmentUpdateByPop = true;
				FragmentManager.PopBackStack ();
				return;
			}
			base.OnBackPressed ();
		}
	}
}
