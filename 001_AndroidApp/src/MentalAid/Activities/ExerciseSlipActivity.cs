/*
 * Shows the Slip exercise screen: its title, top text, helper text and paragraph come from a Slip
 * model and fill the ExerciseSlipView layout. DrawerEnabled is overridden to false and no
 * MenuSelectedIndex is given, unlike the menu screens.
 */
using Android.App;
using Android.OS;
using Android.Widget;

using Lib.ViewModels;

namespace MentalAid.Activities
{
	[Activity]
	public class ExerciseSlipActivity : BaseActivity
	{
		readonly Slip mModel;

		public ExerciseSlipActivity()
		{
			mModel = new Slip();
		}

		protected override bool DrawerEnabled
		{
			get
			{
				return false;
			}
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.ExerciseSlipView);

			Title = mModel.Title;

			FindViewById<TextView>(Resource.Id.SlipTop).Text = mModel.Top;
			FindViewById<TextView>(Resource.Id.SlipHelperText).Text = mModel.HelperText;
			FindViewById<TextView>(Resource.Id.SlipParagraph).Text = mModel.Paragraph;
		}
	}
}
