/*
 * Runs the sign-in screen. It checks the lengths of the typed login and password, shows a spinner,
 * and then, on a thread-pool thread, checks connectivity and posts the credentials through
 * WebData.PostAuth. The result is handled back on the UI thread through RunOnUiThread, because
 * views and dialogs are touched there. A result of 1 makes sure Global.Settings and its User
 * exist, opens LoadActivity with a FullLoad extra and closes this screen; every other outcome
 * shows a message dialog. Back must be pressed twice within three seconds to leave.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Velbera.Droid
{
	[Activity (Label = "@string/app_name", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait )]			
	public class AuthorizationActivity : AppCompatActivity
	{
		/// <summary>
		/// Set by the first Back press and cleared by a delayed handler; while it is true, the next
		/// Back press leaves the screen.
		/// </summary>
		bool doubleBackToExitPressedOnce = false;
		public AuthorizationActivity()
		{

		}

		protected override void OnCreate(Bundle savedInstanceState)
		{

			// From Lollipop on, the window draws its own status bar background instead of a
			// translucent one; this is set before the layout is applied.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop) {
				Window.ClearFlags (WindowManagerFlags.TranslucentStatus);
				Window.AddFlags (WindowManagerFlags.DrawsSystemBarBackgrounds);
			}

			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.activity_authorization);

			var editTextLogin = FindViewById<EditText>(Resource.Id.atLogin);
			var editTextPassword = FindViewById<EditText> (Resource.Id.atPassword);
			var buttonLogin = FindViewById<Button> (Resource.Id.atbutLogin);
			var butRestorePassword = FindViewById<Button> (Resource.Id.atbutRestorePassword);
			var butRegistration = FindViewById<Button> (Resource.Id.atbutRegistration);


			// Restore hands the Global.APIRestore address to whatever app handles a view intent,
			// so it does not open inside this app.
			butRestorePassword.Click += (sender, e) =>
			{
				StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(Global.APIRestore)));
			};
			butRegistration.Click += (sender, e) =>
			{
				StartActivity(new Intent(Application.Context, typeof(RegistrationActivity)));
			};

			buttonLogin.Click += (sender, e) => 
			{
				try
				{
					// Hides the keyboard before validation. Any exception here, such as when no
					// view has focus, is only written to the console, so the login attempt goes
					// on.
					var imm = (Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService);
					imm.HideSoftInputFromWindow(this.CurrentFocus.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.NotAlways);
				}
				catch (Exception ex)
				{
					System.Console.WriteLine(ex);
				}

				// Login needs at least 2 characters and the password at least 5. For example, a
				// 4-character password shows the password dialog and sends no request.
				if (editTextLogin.Text.Length < 2)
				{
					Statics.GetDialog(this, GetString( Resource.String.dialog_title_info), GetString(Resource.String.dlg_auth_login), null).Show();
					return;
				}
				if (editTextPassword.Text.Length < 5) 
				{
					Statics.GetDialog(this, GetString( Resource.String.dialog_title_info) , GetString(Resource.String.dlg_auth_password) , null).Show ();
					return;
				}

				ProgressDialog progress;
				// The styled dialog theme is used only above KitKat; older versions get the
				// default ProgressDialog.
				if (Build.VERSION.SdkInt > BuildVersionCodes.Kitkat)
					progress = new ProgressDialog(this, Resource.Style.AppCompatAlertDialogStyle); 
				else 
					progress = new ProgressDialog(this); 
				progress.SetProgressStyle(ProgressDialogStyle.Spinner);
				progress.SetTitle(GetString(Resource.String.pd_title)); 
				progress.SetMessage(GetString(Resource.String.pd_authorization));
				progress.Show();


				// Both texts are read here on the UI thread, so the worker thread does not touch
				// the EditText views.
				var Email = editTextLogin.Text;
				var Password = editTextPassword.Text;


				System.Threading.ThreadPool.QueueUserWorkItem (o => {

					if ( ! Statics.InternetAccess()){
						RunOnUiThread(() => {
							progress.Dismiss();
							Statics.GetDialog(this, GetString(Resource.String.dialog_title_error), GetString(Resource.String.dlg_no_internet), null).Show();
						});
						return;
					}


					// The password goes through Statics.CreateMD5 before it is sent. res is
					// nullable, and a missing value gets the same generic error as an unknown
					// code.
					var res = WebData.PostAuth(Email, Statics.CreateMD5(Password), Global.Devicetype);
					RunOnUiThread(() => {
						// The password box is cleared whatever the outcome, so a retry means
						// typing it again.
						editTextPassword.Text = string.Empty;
						progress.Dismiss();
						if (res.HasValue)
						{ 
							switch (res.Value)
							{
							case 1:
								// Only missing settings or a missing user are created. An existing
								// User keeps its stored fields and is not given the new Email.
								if (Global.Settings == null)
								{
									Global.Settings = new ItemSettings();
								}
								if (Global.Settings.User == null)
								{
									Global.Settings.User = new ItemUser{ Email = Email,Name = string.Empty };
								}
								var intentLoad = new Intent(Application.Context, typeof(LoadActivity));
								intentLoad.PutExtra("FullLoad",true);
								StartActivity(intentLoad);
								// Finish removes this screen, so Back from LoadActivity does not
								// return to the login form.
								Finish();
								break;
							case 2:
								Statics.GetDialog(this, GetString( Resource.String.dialog_title_info), GetString(Resource.String.dlg_auth_access), null).Show();
								break;
							case 3:
								Statics.GetDialog(this, GetString( Resource.String.dialog_title_info), GetString(Resource.String.dlg_auth_email_verification), null).Show();
								break;
							case 5:
								Statics.GetDialog(this, GetString( Resource.String.dialog_title_info), GetString(Resource.String.dlg_auth_error_password), null).Show();
								break;
							default:
								Statics.GetDialog(this, GetString( Resource.String.dialog_title_info), GetString(Resource.String.dlg_auth_error), null).Show();
								break;
							}
						}
						else 
						{
							Statics.GetDialog(this, GetString( Resource.String.dialog_title_info), GetString(Resource.String.dlg_auth_error), null).Show();
						}
					});
				});
			};
		}

		/// <summary>
		/// The first press shows the double_back toast and arms the flag. A second press within
		/// 3000 ms goes to the base handler, which leaves the screen.
		/// </summary>
		public override void OnBackPressed()
		{
			if (doubleBackToExitPressedOnce)
			{
				base.OnBackPressed ();
				return;
			}
			doubleBackToExitPressedOnce = true;

			Toast.MakeText (this, GetString (Resource.String.double_back), ToastLength.Short).Show();
			new Handler ().PostDelayed (() => {
				doubleBackToExitPressedOnce = false;
			}, 3000);
		}
	}
}
