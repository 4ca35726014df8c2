/*
 * Shows a loading screen while a background task downloads the app's data archives, unpacks them,
 * loads them and then opens MainActivity. Order matters: the settings and base archives are
 * downloaded and unzipped before DataBase.Load reads pia_s.xml and pia_bd.xml. Only after that
 * load are the optional app, picture and page archives in Global.DataBaseSettings fetched and
 * unpacked. A partial load skips both download rounds and only reloads the files already on disk.
 * Success marks Global.Settings.db_loaded and saves the data. A caught exception replaces
 * Global.Settings with a new ItemSettings marked not loaded, and MainActivity still opens after an
 * error dialog.
 */
using System;
using System.IO;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Widget;

using Android.Support.V7.App;
using Android.Views;
using System.Threading.Tasks;
using System.Linq;

namespace Velbera.Droid
{
	/// <summary>
	/// NoHistory keeps this screen out of the back stack, so once MainActivity opens, Back does not
	/// return here.
	/// </summary>
	[Activity(Label = "@string/app_name", Icon = "@drawable/icon", NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]
	public class LoadActivity : AppCompatActivity
	{
		/// <summary>
		/// Set by the first Back press and cleared again 3000 ms later; a second press while it is
		/// set closes the screen.
		/// </summary>
		private bool doubleBackToExitPressedOnce;
		protected override void OnCreate(Bundle savedInstanceState)
		{
			// Lollipop (API 21) is the first level with DrawsSystemBarBackgrounds; clearing
			// TranslucentStatus lets the window paint the status bar itself instead of drawing
			// under it.
			if(Android.OS.Build.VERSION.SdkInt>=BuildVersionCodes.Lollipop)
			{
				Window.ClearFlags (WindowManagerFlags.TranslucentStatus);
				Window.AddFlags (WindowManagerFlags.DrawsSystemBarBackgrounds);
			}
			PowerManager pm = (PowerManager)GetSystemService(Context.PowerService);
			// Keeps the screen and CPU awake for the whole download and unpack. The no-internet, the
			// success and the catch path release it, so any new exit path out of the task must
			// release it too.
			var wl = pm.NewWakeLock(WakeLockFlags.Full, "TAG");
			wl.Acquire ();
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.Load);
			// A missing "FullLoad" extra means a full load.
			bool FullLoad = Intent.GetBooleanExtra ("FullLoad", true);
			TextView textload = FindViewById<TextView> (Resource.Id.textload);
			// Runs the load off the UI thread once task.Start is called, so every view change
			// inside goes through RunOnUiThread, because views may only be touched on the UI
			// thread.
			Task task = new Task (async () =>
				{
					// With no internet the wake lock is released and the dialog is shown; no next
					// screen is opened.
					if(!Statics.InternetAccess())
					{
						wl.Release ();
						RunOnUiThread(()=>Statics.GetDialog(this, 
							GetString (Resource.String.info),
							GetString (Resource.String.Message2),null).Show());
					}
					else{
					RunOnUiThread(()=>textload.Text=GetString (Resource.String.message_load_apps));
					// Supplies the settings and base archive addresses, Getsettings and Getbase,
					// that the full-load steps below download and unpack.
					var data = WebData.GetDataBase (Global.db);
					try
					{
					Global.DataBase = data;
					if (FullLoad) {
						RunOnUiThread(()=>textload.Text=GetString (Resource.String.message_load_settings));
						Console.WriteLine ("[CreateDownloadTask] {0}", Global.DataBase.Getsettings);
						// The handler turns the fraction into a whole percent: a PercentComplete
						// of 0.425 logs as 42.5 and shows as " 42%", because the cast to int drops
						// the fraction.
						Progress<DownloadBytesProgress> progressReporter = new Progress<DownloadBytesProgress> ();
						progressReporter.ProgressChanged += (s, args) =>
						{
							Console.WriteLine ("[progressReporter] {0} precent: {1}", Global.DataBase.Getsettings, 
								100f * args.PercentComplete);
							RunOnUiThread (() => textload.Text = GetString (Resource.String.message_load_settings)+
								String.Format (" {0}%",(int)(100f * args.PercentComplete)));
						};
						var downloadResult = await WebSupport.CreateDownloadTask (Global.DataBase.Getsettings, progressReporter);
						RunOnUiThread(()=>textload.Text=GetString (Resource.String.message_load_db));
						Console.WriteLine ("[CreateDownloadTask] {0}", Global.DataBase.Getbase);
						// A fresh reporter for each download, so the earlier handler, which labels
						// progress with the settings message, does not also fire for the base
						// archive.
						progressReporter = new Progress<DownloadBytesProgress> ();
						progressReporter.ProgressChanged += (s, args) =>
						{
							Console.WriteLine ("[progressReporter] {0} precent: {1}", Global.DataBase.Getbase, 
								100f * args.PercentComplete);
							RunOnUiThread (() => textload.Text = GetString (Resource.String.message_load_db)+
								String.Format (" {0}%",(int)(100f * args.PercentComplete)));
						};
						var downloadResult2 = await WebSupport.CreateDownloadTask (Global.DataBase.Getbase, progressReporter);
						// CreateDownloadTask returns 0 on success, so any other result is a failure. It
						// only warns; unpacking still runs on whatever file is present.
						if (downloadResult != 0 || downloadResult2 != 0) {
							RunOnUiThread(()=>Statics.GetDialog (this, "Ошибка", "Неудалось получить последнию версию базы данных!", null).Show ());
						}
						RunOnUiThread(()=>textload.Text=GetString (Resource.String.message_unzip));
						Console.WriteLine ("[UnZipFile] {0}", Global.DataBase.Getsettings.Split ('/').LastOrDefault ());
						// The local archive name is the last '/' segment of its address, so
						// "files/pack.zip" gives "pack.zip". The archive is unzipped and then
						// deleted from DataFile.path.
						DataZip.UnZipFile (Global.DataBase.Getsettings.Split ('/').LastOrDefault ());
						File.Delete (Path.Combine (DataFile.path,
							Global.DataBase.Getsettings.Split ('/').LastOrDefault ()));
						Console.WriteLine ("[Remove] {0}", Global.DataBase.Getsettings.Split ('/').LastOrDefault ());
						Console.WriteLine ("[UnZipFile] {0}", Global.DataBase.Getbase.Split ('/').LastOrDefault ());
						DataZip.UnZipFile (Global.DataBase.Getbase.Split ('/').LastOrDefault ());
						File.Delete (Path.Combine (DataFile.path,
							Global.DataBase.Getbase.Split ('/').LastOrDefault ()));
						Console.WriteLine ("[Remove] {0}", Global.DataBase.Getbase.Split ('/').LastOrDefault ());
					}
					// Runs on both paths: after a full load it reads the freshly unpacked files,
					// and after a partial load it reads the ones already on disk.
					DataBase.Load ("pia_s.xml", "pia_bd.xml");
					if (FullLoad) {
						// Each optional archive is downloaded only when its address is set, and
						// unlike the first round, these download results are not checked.
						if (Global.DataBaseSettings.Apps != null) {
							RunOnUiThread(()=>textload.Text=GetString (Resource.String.message_load_apps));
							Console.WriteLine ("[CreateDownloadTask] {0}",Global.DataBaseSettings.Apps);
							Progress<DownloadBytesProgress> progressReporter = new Progress<DownloadBytesProgress> ();
							progressReporter.ProgressChanged += (s, args) =>
							{
								Console.WriteLine ("[progressReporter] {0} precent: {1}",Global.DataBaseSettings.Apps, 
									100f * args.PercentComplete);
								RunOnUiThread (() => textload.Text = GetString (Resource.String.message_load_apps)+
									String.Format (" {0}%",(int)(100f * args.PercentComplete)));
							};
							await WebSupport.CreateDownloadTask ( Global.DataBaseSettings.Apps, progressReporter);
						}
						if(Global.DataBaseSettings.Urlpic != null)
						{
							RunOnUiThread(()=>textload.Text=GetString (Resource.String.message_load));
							Console.WriteLine ("[CreateDownloadTask] {0}",Global.DataBaseSettings.Urlpic);
							Progress<DownloadBytesProgress> progressReporter = new Progress<DownloadBytesProgress> ();
							progressReporter.ProgressChanged += (s, args) =>
							{
								Console.WriteLine ("[progressReporter] {0} precent: {1}",Global.DataBaseSettings.Urlpic, 
									100f * args.PercentComplete);
								RunOnUiThread (() => textload.Text = GetString (Resource.String.message_load)+
									String.Format (" {0}%",(int)(100f * args.PercentComplete)));
							};
							await WebSupport.CreateDownloadTask (
								Global.DataBaseSettings.Urlpic, progressReporter);
						}
						if(Global.DataBaseSettings.Urlhtml != null)
						{
							RunOnUiThread(()=>textload.Text=GetString (Resource.String.message_load_html));
							Console.WriteLine ("[CreateDownloadTask] {0}",Global.DataBaseSettings.Urlhtml);
							Progress<DownloadBytesProgress> progressReporter = new Progress<DownloadBytesProgress> ();
							progressReporter.ProgressChanged += (s, args) =>
							{
								Console.WriteLine ("[progressReporter] {0} precent: {1}",Global.DataBaseSettings.Urlhtml, 
									100f * args.PercentComplete);
								RunOnUiThread (() => textload.Text = GetString (Resource.String.message_load_html)+
									String.Format (" {0}%",(int)(100f * args.PercentComplete)));
							};
							await WebSupport.CreateDownloadTask (Global.DataBaseSettings.Urlhtml, progressReporter);
						}
						// Like the download steps above, unpacking skips a picture or page archive that
						// the settings do not name.
						RunOnUiThread(()=>textload.Text=GetString (Resource.String.message_unzip));
						if(Global.DataBaseSettings.Urlpic != null)
						{
							Console.WriteLine ("[UnZipFile] {0}", Global.DataBaseSettings.Urlpic.Split ('/').LastOrDefault ());
							// Unlike the settings and base archives, these unzip calls pass a
							// second argument: "piapic" for the pictures and "pia" for the pages.
							DataZip.UnZipFile (Global.DataBaseSettings.Urlpic.Split ('/').LastOrDefault (), "piapic");
							File.Delete (Path.Combine (DataFile.path,
								Global.DataBaseSettings.Urlpic.Split ('/').LastOrDefault ()));
							Console.WriteLine ("[Remove] {0}", Global.DataBaseSettings.Urlpic.Split ('/').LastOrDefault ());
						}
						if(Global.DataBaseSettings.Urlhtml != null)
						{
							Console.WriteLine ("[UnZipFile] {0}", Global.DataBaseSettings.Urlhtml.Split ('/').LastOrDefault ());
							DataZip.UnZipFile (Global.DataBaseSettings.Urlhtml.Split ('/').LastOrDefault (),"pia");
							File.Delete (Path.Combine (DataFile.path,
								Global.DataBaseSettings.Urlhtml.Split ('/').LastOrDefault ()));
							Console.WriteLine ("[Remove] {0}", Global.DataBaseSettings.Urlhtml.Split ('/').LastOrDefault ());
						}

					}
					// Reached only when no step above threw. SplashActivity reads db_loaded on the
					// next start to choose MainActivity over this screen, and the flag is set
					// before DataFile.SaveAll runs.
					Global.Settings.db_loaded = true;
					DataFile.SaveAll ();
					// Released before MainActivity starts, so the lock does not outlive the load.
					wl.Release ();
					RunOnUiThread(()=>{ 
						StartActivity (new Android.Content.Intent (Android.App.Application.Context, typeof(MainActivity)));
					});
					}
					catch (Exception ex)
					{
						// Any exception thrown inside the try ends up here. The lock is released,
						// the settings are reset with db_loaded false, and navigation to
						// MainActivity still happens after the error dialog.
						wl.Release ();
						Console.WriteLine (ex);
						Global.Settings = new ItemSettings ();
						Global.Settings.db_loaded = false;
						RunOnUiThread(()=>{
							Statics.GetDialog (this, "Ошибка", "Неудалось получить последнию версию базы данных!", null).Show ();
							StartActivity (new Android.Content.Intent (Android.App.Application.Context, typeof(MainActivity)));
						});
					}
					}
				});
			task.Start ();
		}
		public override void OnBackPressed ()
		{
			// A first press only arms the flag and shows a toast; Finish runs only on a second
			// press within the 3000 ms window set below.
			if (doubleBackToExitPressedOnce)
			{
				this.Finish ();
				return;
			}
			this.doubleBackToExitPressedOnce = true;
			Toast.MakeText (this, this.GetString(Resource.String.toast_back_double_click), ToastLength.Short).Show ();
			// The Handler is created on the UI thread, so the reset also runs there, 3000 ms after
			// the first press.
			new Handler().PostDelayed(()=>doubleBackToExitPressedOnce=false, 3000);
		}
	}
}
