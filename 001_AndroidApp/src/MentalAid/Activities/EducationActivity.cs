/*
 * Shows the education screen. Two texts and a link text from an Education model fill the
 * EducationView layout. While the activity is resumed, a tap on the link opens the model's
 * RealLink, which is a separate value from the shown text, in an app that views addresses.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

using Lib.ViewModels;

namespace MentalAid.Activities
{
	[Activity]
	public class EducationActivity : BaseActivity
	{
		readonly Education mModel;
		TextView mLink;

		public EducationActivity()
		{
			mModel = new Education();
		}

		protected override int MenuSelectedIndex => 6;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Title = mModel.Title;
			SetContentView(Resource.Layout.EducationView);

			FindViewById<TextView>(Resource.Id.EducationNormalOne).Text = mModel.NormalOne;
			FindViewById<TextView>(Resource.Id.EducationNormalTwo).Text = mModel.NormalTwo;
			mLink = FindViewById<TextView>(Resource.Id.EducationLink);
			mLink.Text = mModel.Link;
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Paired with the removal in OnPause, so only one handler is attached at a time.
			mLink.Click += OpenLink;
		}

		protected override void OnPause()
		{
			base.OnPause();
			mLink.Click -= OpenLink;
		}

		void OpenLink(object sender, EventArgs e)
		{
			StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(mModel.RealLink)));
		}
	}
}
