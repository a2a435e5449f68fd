/*
 * Shows the basic assumptions screen. The title and a single paragraph come from a BasicAssumption
 * model made with the activity. They are set into the BasicAssumptionsView layout once on
 * creation, under menu index 4.
 */
using Android.App;
using Android.OS;
using Android.Widget;

using Lib.ViewModels;

namespace MentalAid.Activities
{
	[Activity]
	public class BasicAssumptionsActivity : BaseActivity
	{
		readonly BasicAssumption mModel;

		public BasicAssumptionsActivity()
		{
			mModel = new BasicAssumption();
		}

		protected override int MenuSelectedIndex => 4;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Title = mModel.Title;
			SetContentView(Resource.Layout.BasicAssumptionsView);

			FindViewById<TextView>(Resource.Id.BasicAssumptionParagraph).Text = mModel.Paragraph;
		}
	}
}
