/*
 * Launcher splash screen. On each resume it stores the window and connectivity managers in Statics
 * and starts a background task, unless one is already running. The task loads stored data and
 * reads the device ID. When Play Services is available, it also gets a messaging token, registers
 * and subscribes it, and starts RegistrationIntentService. It then opens StartScreen when
 * Global.Settings is null, MainActivity when the database was loaded, and otherwise LoadActivity
 * for a partial load.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using System;
using System.Threading.Tasks;
using Android.Gms.Gcm.Iid;
using Android.Gms.Gcm;
using Android.Provider;
using Velbera.Droid;
using Android.Content.PM;

namespace Velbera.Droid
{
	[Activity (MainLauncher= true, 
		Theme = "@style/MyTheme.Splash",
		Label = "@string/app_name", Icon = "@drawable/icon",
		NoHistory = true,  ScreenOrientation= ScreenOrientation.Portrait)]
	public class SplashActivity : Activity
	{
		static readonly string TAG = "X:" + typeof (SplashActivity).Name;
		Task startupWork { get; set; }
		#region|| Activity Lifecycle ||
		protected override void OnResume ()
		{
			base.OnResume ();
			Statics.WindowManager = Android.Runtime.Extensions.JavaCast<Android.Views.IWindowManager> (Android.App.Application.Context.GetSystemService ("window"));
			Statics.ConnectivityManager = (Android.Net.ConnectivityManager)GetSystemService ("connectivity");
			// The Running check stops a repeated resume from starting a duplicate task while the
			// first is still working; a finished task is replaced.
			if (startupWork != null && startupWork.Status == TaskStatus.Running)
				return;

			startupWork = new Task (() => {
				Log.Debug (TAG, "Performing some startup work that takes a bit of time.");
				Global.LoadData("GoogleplayPia");
				DataBase.Load ("pia_s.xml", "pia_bd.xml");
				DataFile.DataBaseLoad ();
				Global.DeviceId = Settings.Secure.GetString (Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
				bool playServicesAvailable = Statics.IsPlayServicesAvailable (this);
				if (playServicesAvailable) {
					// A token or registration failure is only logged; the service is still started
					// and navigation still happens.
					try
					{
					InstanceID instanceID = InstanceID.GetInstance(this);
					Statics.TokenGCM = instanceID.GetToken("YOUR_GCM_SENDER_ID", GoogleCloudMessaging.InstanceIdScope, null);
						System.Console.WriteLine("[token] "+Statics.TokenGCM);
						Statics.SendRegistrationToAppServer (Statics.TokenGCM);
						Statics.Subscribe (Statics.TokenGCM, this);
						}
						catch(Exception e)
					{
						System.Console.WriteLine(e);
					}
					Intent intent = new Intent (this, typeof (RegistrationIntentService));
					StartService (intent);

					System.Console.WriteLine ("[RegistrationIntentService] load");
					Log.Debug (TAG, "Working in the background - important stuff.");
				}


				Log.Debug (TAG, "Work is finished - start StartScreen.");
				if (Global.Settings != null) {
					System.Console.WriteLine ("Global.Settings.db_loaded = {0}", Global.Settings.db_loaded);
					System.Console.WriteLine ("Global.Settings.App_id = {0}", Global.Settings.App_id);
					if ( Global.Settings.db_loaded ) {
						// StartActivity is called straight from the background task, not through
						// RunOnUiThread, and NoHistory drops this splash screen from the back
						// stack once the next screen shows.
						StartActivity (new Intent (Android.App.Application.Context, typeof(MainActivity)));
					} else {
						Intent MyIntent = new Intent (Android.App.Application.Context, typeof(LoadActivity));
						// false: a partial load, from the files already on disk.
						MyIntent.PutExtra ("FullLoad", false);

						StartActivity (MyIntent);
					}
				} else {
					StartActivity (new Intent (Android.App.Application.Context, typeof (StartScreen)));
				}
			});
			startupWork.Start ();
		}
		#endregion
	}
}
