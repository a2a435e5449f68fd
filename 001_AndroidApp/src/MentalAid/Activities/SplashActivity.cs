/*
 * Launcher entry that immediately starts the front page; NoHistory keeps it off the back stack.
 */
using Android.App;
using Android.OS;

namespace MentalAid.Activities
{
	[Activity(Label = "@string/app_name", MainLauncher = true, Icon = "@drawable/ic_launcher", NoHistory = true, Theme = "@style/Theme.Splash")]
	public class SplashActivity : Activity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			StartActivity(typeof(MainActivity));
		}
	}
}
