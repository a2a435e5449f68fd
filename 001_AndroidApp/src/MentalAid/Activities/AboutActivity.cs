/*
 * Shows the About screen. An About model created with the activity supplies the title and three
 * texts, which are copied once into the AboutView layout's text views. The layout must be set
 * before those views can be found, and menu index 3 marks this screen.
 */
using Android.App;
using Android.OS;
using Android.Widget;

using Lib.ViewModels;

namespace MentalAid.Activities
{
	[Activity]
	public class AboutActivity : BaseActivity
	{
		readonly About mModel;

		public AboutActivity()
		{
			mModel = new About();
		}

		protected override int MenuSelectedIndex => 3;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Title = mModel.Title;
			SetContentView(Resource.Layout.AboutView);

			FindViewById<TextView>(Resource.Id.AboutTop).Text = mModel.Top;
			FindViewById<TextView>(Resource.Id.AboutBoldOne).Text = mModel.BoldOne;
			FindViewById<TextView>(Resource.Id.AboutParagraph).Text = mModel.Paragraph;
		}
	}
}
