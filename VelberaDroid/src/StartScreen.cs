/*
 * Offers two buttons: one opens AuthorizationActivity, and the other opens PayActivity for
 * entering or buying a key. Each button finishes this activity after starting the next one, so it
 * is not left on the back stack. Back must be pressed twice within three seconds to exit.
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
	public class StartScreen : AppCompatActivity
	{
		bool doubleBackToExitPressedOnce;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			//For Android Status Bar
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				// Clears translucent status and lets the window draw the status bar background;
				// the version check guards these flags, which need Lollipop or later.
				this.Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
				this.Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
			}

			//For Xamarin default
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.StartScreen);

			Button buttonAuthorization = FindViewById<Button>(Resource.Id.buttonStartScreenAuthorization);
			Button buttonBuyKey = FindViewById<Button>(Resource.Id.buttonStartScreenBuyKey);

			buttonAuthorization.Click += (sender, e) =>
			{
				StartActivity(new Intent(Application.Context, typeof(AuthorizationActivity)));
				Finish();
			};
			buttonBuyKey.Click += (sender, e) =>
			{
				StartActivity(new Intent(Application.Context, typeof(PayActivity)));
				Finish();
			};
		}

        public override void OnBackPressed()
        {
            // The first press only sets the flag and shows a toast; a second press within the
            // window performs the normal back action.
            if (doubleBackToExitPressedOnce)
            {
                base.OnBackPressed();
                return;
            }

            this.doubleBackToExitPressedOnce = true;
            Toast.MakeText(this, GetString(Resource.String.app_exit), ToastLength.Short).Show();

            new Handler().PostDelayed(() => { doubleBackToExitPressedOnce = false; }, 3000);
        }
	}
}
