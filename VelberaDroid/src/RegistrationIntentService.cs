/*
 * Fetches a GCM registration token on a background intent service, stores it in Statics.TokenGCM,
 * passes it to Statics.SendRegistrationToAppServer and subscribes it to a topic, logging any
 * failure instead of throwing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Gcm.Iid;
using Android.Util;

namespace Velbera.Droid
{
	[Service(Exported = false)]
	class RegistrationIntentService : IntentService
	{
		static object locker = new object();

		public RegistrationIntentService() : base("RegistrationIntentService") { }

		/// <summary>
		/// IntentService runs this on its worker thread, so the blocking GetToken call stays off
		/// the UI thread.
		/// </summary>
		protected override void OnHandleIntent(Intent intent)
		{
			try
			{
				Log.Info("RegistrationIntentService", "Calling InstanceID.GetToken");
				// The static lock keeps concurrent starts of this service from fetching and
				// subscribing at the same time.
				lock (locker)
				{
					var instanceID = InstanceID.GetInstance(this);
					var token = instanceID.GetToken("YOUR_GCM_SENDER_ID", GoogleCloudMessaging.InstanceIdScope, null);

					Log.Info("RegistrationIntentService", "GCM Registration Token: " + token);
					// An exception here skips Subscribe and ends in the catch below.
					SendRegistrationToAppServer(token);
					Subscribe(token);
				}
			}
			catch (Exception)
			{
				// The failure is only logged; this service schedules no retry.
				Log.Debug("RegistrationIntentService", "Failed to get a registration token");
				return;
			}
		}

		void SendRegistrationToAppServer(string token)
		{
			Statics.TokenGCM = token;
			Statics.SendRegistrationToAppServer(token);
		}

		void Subscribe(string token)
		{
			var pubSub = GcmPubSub.GetInstance(this);
			// Subscribes this token to the single "global" topic.
			pubSub.Subscribe(token, "/topics/global", null);
		}
	}
}
