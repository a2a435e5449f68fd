/*
 * Shows the getting started screen: a top text, then seven steps from the GettingStarted model.
 * The steps are joined into one styled string in which each heading is bold and is followed by its
 * paragraph and a blank line.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Widget;

using Lib.ViewModels;

namespace MentalAid.Activities
{
	[Activity]
	public class GettingStartedActivity : BaseActivity
	{
		readonly GettingStarted mModel;

		public GettingStartedActivity()
		{
			mModel = new GettingStarted();
		}

		protected override int MenuSelectedIndex => 1;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Title = mModel.Title;
			SetContentView(Resource.Layout.GettingStartedView);

			FindViewById<TextView>(Resource.Id.GettingStartedTop).Text = mModel.Top;

			// Seven steps, each a bold heading followed by its paragraph.
			var bold = new[] { mModel.BoldOne, mModel.BoldTwo, mModel.BoldThree, mModel.BoldFour, mModel.BoldFive, mModel.BoldSix, mModel.BoldSeven };
			var normal = new[] { mModel.NormalOne, mModel.NormalTwo, mModel.NormalThree, mModel.NormalFour, mModel.NormalFive, mModel.NormalSix, mModel.NormalSeven };

			SpannableStringBuilder theString = new SpannableStringBuilder();
			// The loop runs over bold, so normal must be at least as long as bold; here both hold
			// seven entries.
			for (int i = 0; i < bold.Length; i++)
			{
				// The start offset is taken before the heading is appended, so the span covers
				// exactly the heading: with 20 characters already built and an 8-character
				// heading, bold runs from 20 to 28.
				var start = theString.Length();
				theString.Append(bold[i]);
				// ExclusiveExclusive keeps text appended right after the heading, such as the
				// newline and paragraph, from being made bold.
				theString.SetSpan(new StyleSpan(TypefaceStyle.Bold), start, theString.Length(), SpanTypes.ExclusiveExclusive);
				theString.Append(System.Environment.NewLine);
				theString.Append(normal[i]);
				theString.Append(System.Environment.NewLine);
				theString.Append(System.Environment.NewLine);
			}

			// BufferType.Spannable keeps the bold spans when the text is set.
			FindViewById<TextView>(Resource.Id.GettingStartedText).SetText(theString, TextView.BufferType.Spannable);
		}
	}
}
