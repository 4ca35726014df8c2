/*
 * Lets a user enter a key and check it against the server, or open the key purchase address
 * through an ActionView intent. LoadData shows a spinner and runs the internet check and
 * WebData.PostRegistrationKey on a thread-pool thread. It then returns to the UI thread to dismiss
 * the spinner and react to the returned code. Back has to be pressed twice within three seconds to
 * leave.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace Velbera.Droid
{
	[Activity(Label = "@string/app_name", Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait)]
	public class PayActivity : AppCompatActivity
	{
		bool doubleBackToExitPressedOnce;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			//For Android Status Bar
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				this.Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
				this.Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
			}

			//For Xamarin default
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.PayActivity);

			TextView textViewKey = FindViewById<TextView>(Resource.Id.editTextPayKey);
			Button buttonEnter = FindViewById<Button>(Resource.Id.buttonPayEnter);
			Button buttonBuyKey = FindViewById<Button>(Resource.Id.buttonPayBuyKey);

			buttonEnter.Click += (sender, e) =>
			{
				// An empty key is ignored; nothing else about its format is checked before it is
				// sent.
				if (textViewKey.Text.Length > 0)
				{
					LoadData(textViewKey.Text);
				}
			};
            buttonBuyKey.Click += (sender, e) =>
            {
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(Global.APIBuyKey)));
            };
		}

		public void LoadData(string key)
		{
			ProgressDialog progressDialog;
			// The styled dialog is used only above KitKat; older releases get the default look.
			if (Build.VERSION.SdkInt > BuildVersionCodes.Kitkat)
			{
				progressDialog = new ProgressDialog(this, Resource.Style.ProgressDialogStyle);
			}
			else
			{
				progressDialog = new ProgressDialog(this);
			}
			progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
			progressDialog.SetTitle(GetString(Resource.String.app_wait));
			progressDialog.SetMessage(GetString(Resource.String.app_check));
			progressDialog.Show();
			// Network calls run off the UI thread, and every dialog change goes back through
			// RunOnUiThread.
			System.Threading.ThreadPool.QueueUserWorkItem(o =>
			{
				if (!Statics.InternetAccess())
				{
					RunOnUiThread(() =>
					{
						progressDialog.Dismiss();
						//No internet access.
						Statics.GetDialog(this, GetString(Resource.String.app_error_no_internet), GetString(Resource.String.app_error_no_internet_message), null).Show();
					});
					// Returns before posting the key, so no request is made without connectivity.
					return;
				}

				int? result = WebData.PostRegistrationKey(key, Global.Devicetype);
				RunOnUiThread(() =>
				{
					progressDialog.Dismiss();
					// Codes other than 1, 2 and 5, and a null result, all fall through to the
					// generic error dialog below.
					if (result != null)
					{
						switch ((int)result)
						{
							case 1:
								//Load data
								Intent intent = new Intent(Application.Context, typeof(LoadActivity));
								// Extra passed to LoadActivity; Finish then removes this screen,
								// so going back from loading does not return to key entry.
								intent.PutExtra("FullLoad", true);
								StartActivity(intent);
								Finish();
								return;
							case 2:
								Statics.GetDialog(this, GetString(Resource.String.app_error_alert), GetString(Resource.String.app_poll_add_key_but), null).Show();
								return;
							case 5:
								Statics.GetDialog(this, GetString(Resource.String.app_error_alert), GetString(Resource.String.app_poll_add_key_countover), null).Show();
								return;
						}
					}
					Statics.GetDialog(this, GetString(Resource.String.app_error_alert), GetString(Resource.String.app_poll_add_erorr), null).Show();
				});
			});
		}

		public override void OnBackPressed()
		{
			if (doubleBackToExitPressedOnce)
			{
				base.OnBackPressed();
				return;
			}

			this.doubleBackToExitPressedOnce = true;
			Toast.MakeText(this, GetString(Resource.String.app_exit), ToastLength.Short).Show();

			// After 3000 ms the flag resets, so a second press later than that only shows the
			// toast again.
			new Handler().PostDelayed(() => { doubleBackToExitPressedOnce = false; }, 3000);
		}
	}
}
