/*
 * Shows the exercise's introduction in portrait and starts the audio exercise when the device is
 * turned to landscape. The second paragraph is set in bold inside one spannable text.
 * OrientationManager converts sensor angles into four screen orientations and raises its event
 * only when the orientation changes. Both activities enable it only while resumed.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Hardware;

using Java.Net;
using Java.IO;

using Lib.ViewModels;
using Android.Text;
using Android.Text.Style;
using Android.Graphics;
using System;
using Lib.Localization;

namespace MentalAid.Activities
{
	[Activity]
	public class ExerciseMaerkInfoActivity : BaseActivity
	{
		readonly Maerk mModel;
		OrientationManager mOrientationManager;

		const string MaerkProductId = "exercise.maerk";
		bool mIsBuyingProduct;

		public ExerciseMaerkInfoActivity()
		{
			mModel = new Maerk();
		}

		/// <summary>
		/// Turns off the navigation drawer for this screen.
		/// </summary>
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
			SetContentView(Resource.Layout.ExerciseMaerkInfoView);

			Title = mModel.Title;

			var paymentWall = FindViewById<LinearLayout>(Resource.Id.PaymentWall);
			// The payment wall panel is always made visible here.
			paymentWall.Visibility = ViewStates.Visible;
			FindViewById<TextView>(Resource.Id.PaymentWallText).Text = mModel.TurnAround;

			FindViewById<TextView>(Resource.Id.HelperText).Text = mModel.HelperText;


			SpannableStringBuilder theString = new SpannableStringBuilder();
			theString.Append(mModel.Paragraph);
			theString.Append(System.Environment.NewLine);
			theString.Append(System.Environment.NewLine);

			// The bold span starts where ParagraphTwo begins and covers its trimmed length. For
			// example, a 20-character ParagraphTwo ending in two spaces gets 18 bold characters.
			// ParagraphThree is not bold, because the span is exclusive at both ends.
			var start = theString.Length();
			theString.Append(mModel.ParagraphTwo);
			theString.SetSpan(new StyleSpan(TypefaceStyle.Bold), start, start + mModel.ParagraphTwo.Trim().Length, SpanTypes.ExclusiveExclusive);

			theString.Append(mModel.ParagraphThree);

			FindViewById<TextView>(Resource.Id.ParagraphText).SetText(theString, TextView.BufferType.Spannable);

			mOrientationManager = new OrientationManager(this);
			mOrientationManager.OrientationChanged += OrientationChanged;
		}

		void OrientationChanged(OrientationManager.ScreenOrientation orientation)
		{
			// Starts the exercise on each change to either landscape side. The manager reports
			// only changes, so holding the device in landscape starts it once.
			if (orientation == OrientationManager.ScreenOrientation.Landscape || orientation == OrientationManager.ScreenOrientation.ReversedLandscape)
			{
				System.GC.Collect();
				StartActivity(typeof(ExerciseMaerkActivity));
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Listening only while resumed keeps the sensor from launching the exercise while this
			// screen is in the background.
			mOrientationManager.Enable();
		}

		protected override void OnPause()
		{
			base.OnPause();
			mOrientationManager.Disable();
		}
	}
}

namespace MentalAid
{
	/// <summary>
	/// Orientation manager.
	/// </summary>
	public class OrientationManager : OrientationEventListener
	{
		public OrientationManager(Android.Content.Context context, SensorDelay rate) : base(context, rate)
		{
		}

		public OrientationManager(Android.Content.Context context) : base(context)
		{
		}

		public enum ScreenOrientation
		{
			ReversedLandscape,
			Landscape,
			Portrait,
			ReversedPortrait
		}

		public ScreenOrientation CurrentOrientation { get; private set; }
		public event Action<ScreenOrientation> OrientationChanged;

		/// <summary>
		/// Maps the angle in degrees: 60 to 140 gives ReversedLandscape, 140 to 220
		/// ReversedPortrait, 220 to 300 Landscape, and anything else Portrait. Boundary values go
		/// to the earlier branch, so 140 is ReversedLandscape. Example: 270 gives Landscape and 10
		/// gives Portrait.
		/// </summary>
		public override void OnOrientationChanged(int orientation)
		{
			// OrientationUnknown is reported when the device lies flat.
			if (orientation == OrientationUnknown)
				return;

			ScreenOrientation newOrientation;
			if (orientation >= 60 && orientation <= 140)
				newOrientation = ScreenOrientation.ReversedLandscape;
			else if (orientation >= 140 && orientation <= 220)
				newOrientation = ScreenOrientation.ReversedPortrait;
			else if (orientation >= 220 && orientation <= 300)
				newOrientation = ScreenOrientation.Landscape;
			else
				newOrientation = ScreenOrientation.Portrait;

			// CurrentOrientation starts as ReversedLandscape, the enum's first value, so a first
			// reading in that range raises no event.
			if (newOrientation != CurrentOrientation)
			{
				CurrentOrientation = newOrientation;
				OrientationChanged?.Invoke(CurrentOrientation);
			}
		}
	}

}
