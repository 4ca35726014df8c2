/*
 * Listens for instance ID token refreshes and responds to each one by starting
 * RegistrationIntentService, the same service SplashActivity starts at launch.
 */
using Android.App;
using Android.Content;
using Android.Gms.Gcm.Iid;

namespace Velbera.Droid
{
	[Service(Exported = false), IntentFilter(new[] { "com.google.android.gms.iid.InstanceID" })]
	class MyInstanceIDListenerService : InstanceIDListenerService
	{
		public override void OnTokenRefresh()
		{
			var intent = new Intent(this, typeof(RegistrationIntentService));
			StartService(intent);
		}
	}
}
