/*
 * Shows the video introduction screen. A paragraph and a link text from the VideoIntro model fill
 * the VideoIntroView layout, and the play image is kept in a field. While the activity is resumed,
 * a tap on that image hands the model's AndroidVideoUrl to another app to view.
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
	public class VideoIntroActivity : BaseActivity
	{
		readonly VideoIntro mModel;
		ImageView mPlay;

		public VideoIntroActivity()
		{
			mModel = new VideoIntro();
		}

		protected override int MenuSelectedIndex => 2;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Title = mModel.Title;
			SetContentView(Resource.Layout.VideoIntroView);

			FindViewById<TextView>(Resource.Id.VideoParagraph).Text = mModel.Paragraph;
			FindViewById<TextView>(Resource.Id.VideoLinkToModel).Text = mModel.LinkToModel;
			mPlay = FindViewById<ImageView>(Resource.Id.VideoPlay);
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Attached on resume and detached on pause, so repeated resumes never leave more than
			// one handler.
			mPlay.Click += PlayVideo;
		}

		protected override void OnPause()
		{
			base.OnPause();
			mPlay.Click -= PlayVideo;
		}

		void PlayVideo(object sender, EventArgs e)
		{
			// The video is played by the phone's own video player.
			StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(mModel.AndroidVideoUrl)));
		}
	}
}
