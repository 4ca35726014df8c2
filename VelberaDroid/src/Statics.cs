/*
 * Static helpers for the Android app: shared state (the GCM token and the window and connectivity
 * managers), alert dialogs, string hashing and Base64 encoding, a Google Play Services check, and
 * push subscription calls. Callers must assign ConnectivityManager before InternetAccess is used,
 * and both push registration methods depend on InternetAccess.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Views;
using Android.Support.V7.App;
using System.Security.Cryptography;
using System.Text;
using Android.Provider;
using Android.Gms.Common;
using Android.Gms.Gcm;
using Android.OS;
using Android.Graphics;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace Velbera.Droid
{
	public static class Statics
	{
		public static string TokenGCM { get; set; }
		public static IWindowManager WindowManager { get; set;}
		public static ConnectivityManager ConnectivityManager { get; set; }
		/// <summary>
		/// Builds a dialog with a single positive button that runs clickOk, if one was given, and
		/// then logs. The builder is returned so the caller can show it.
		/// </summary>
		public static AlertDialog.Builder GetDialog(Activity layoutActivity, string title, string messages, Action clickOk=null) {
			var builder = new AlertDialog.Builder (layoutActivity, Resource.Style.Base_Theme_AppCompat_Light_Dialog_Alert);
			builder.SetTitle(title).SetMessage(messages).SetPositiveButton ("Окей", (e, o) => {
				if(clickOk!=null)
				{
					clickOk();
				}
				Console.WriteLine("Yes");
			}).Create ();
			return builder;
		}
		public static bool InternetAccess ()
		{
			// If ConnectivityManager was never assigned, the resulting exception is caught here
			// and treated as offline.
			try {
				NetworkInfo networkInfo = ConnectivityManager.ActiveNetworkInfo;
				return (networkInfo != null && networkInfo.IsConnected);
			} catch (Exception ex) {
				Console.WriteLine (ex);
				return false;
			}
		}
		public static string CreateMD5(string input)
		{
			// Use input string to calculate MD5 hash
			using (MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				// ASCII encoding turns any non-ASCII character into '?', so different non-ASCII
				// inputs can produce the same hash.
				byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
				byte[] hashBytes = md5.ComputeHash(inputBytes);
				// Convert the byte array to hexadecimal string
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < hashBytes.Length; i++)
				{
					// "X2" writes each byte as two uppercase hex digits, so byte 0x0A becomes "0A"
					// and the 16-byte digest becomes 32 characters.
					sb.Append(hashBytes[i].ToString("X2"));
				}
				return sb.ToString();
			}
		}

		public static string EncodeTo64(string text)
		{
			return System.Convert.ToBase64String (System.Text.UTF8Encoding.UTF8.GetBytes (text));
		}
		public static bool IsPlayServicesAvailable(Activity main)
		{
			int resultCode;

			resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(main);
			if (resultCode != ConnectionResult.Success)
			{
				// A resolvable error shows the Play Services error dialog, but the method still
				// returns false.
				if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
				{
					Dialog dialog = GooglePlayServicesUtil.GetErrorDialog(resultCode, main, 0);
					dialog.Show();
					Console.WriteLine("[IsPlayServicesAvailable] " + GoogleApiAvailability.Instance.GetErrorString(resultCode));
				}
				else
				{
					Console.WriteLine("[IsPlayServicesAvailable] " + "Sorry, this device is not supported");

				}
				return false;
			}
			else
			{
				Console.WriteLine("[IsPlayServicesAvailable] " + "Google Play Services is available.");
				return true;
			}
		}
		public static void SendRegistrationToAppServer(string token)
		{
			ItemRequsetPush item = new ItemRequsetPush();
			item.mode = WebData.RequestType.subscribe;
			item.id_user = 1;
			item.deviceID = Global.DeviceId;
			item.deviceToken = token;
			item.devicePlatform = 0;
			// When offline, the request is silently dropped and nothing is retried.
			if(Statics.InternetAccess()){
			WebData.PostRegistrationPush (item);
			}
		}
		public static void SendUnRegistrationToAppServer(string token)
		{
			ItemRequsetPush item = new ItemRequsetPush();
			item.mode = WebData.RequestType.unsubscribe;
			item.id_user = 1;
			item.deviceID = Global.DeviceId;
			item.deviceToken = token;
			item.devicePlatform = 0;
			if(Statics.InternetAccess()){
				WebData.PostRegistrationPush (item);
			}
		}
		public static void Subscribe(string token, Activity main)
		{
			GcmPubSub pubSub = GcmPubSub.GetInstance(main);
			// Subscribes this registration token to the "/topics/global" topic with no extra
			// options.
			pubSub.Subscribe(token, "/topics/global", null);
		}
	}
}
