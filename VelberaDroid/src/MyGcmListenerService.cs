/*
 * Handles an incoming push message: it reads the "message" extra, logs it and posts it as a
 * notification that opens MainActivity. The stored token is then passed to
 * Statics.SendUnRegistrationToAppServer.
 */
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.OS;
using Android.Support.V7.App;
using Android.Util;

namespace Velbera.Droid
{
	[Service(Exported = false), IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" })]
	public class MyGcmListenerService : GcmListenerService
	{

		public override void OnMessageReceived(string from, Bundle data)
		{
			string message = data.GetString("message");
			Log.Debug("MyGcmListenerService", "From:    " + from);
			Log.Debug("MyGcmListenerService", "Message: " + message);

			SendNotification(message);

			Statics.SendUnRegistrationToAppServer (Statics.TokenGCM);
		}

		void SendNotification(string message)
		{
			var intent = new Intent(this, typeof(MainActivity));
			intent.AddFlags(ActivityFlags.ClearTop);
			// OneShot makes the pending intent usable once, and ClearTop clears any activities
			// above an existing MainActivity instead of stacking a new one on top.
			var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);

			var notificationBuilder = new Notification.Builder (this)
				.SetSmallIcon (Resource.Drawable.icon)
				.SetContentTitle ("GCM Message")
				.SetContentText (message)
				.SetAutoCancel (true)
				.SetContentIntent (pendingIntent);

			var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
			// The fixed id 0 means each new message replaces the previous notification.
			notificationManager.Notify(0, notificationBuilder.Build());
		}
	}
}
