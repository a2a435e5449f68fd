/*
 * Front page that shows text from the FrontPage model and an exercise pager, with two dots marking
 * the visible page. Swipes reported by the exercise view switch which dot is lit. Tapping an
 * exercise opens its activity. Both handlers are attached on resume and removed on pause, so they
 * never stack.
 */
using System;

using Android.App;
using Android.OS;
using Android.Widget;

using Lib.ViewModels;
using MentalAid.Adapters;

namespace MentalAid.Activities
{
	[Activity]
	public class MainActivity : BaseActivity
	{
		private ExerciseView mExerciseView;
		private readonly FrontPage mModel;
		private ExercisePagerAdapter mAdapter;
		private ImageView mPageControlOne;
		private ImageView mPageControlTwo;

		/// <summary>
		/// Starts at 0, so an initial report of page 0 changes no images.
		/// </summary>
		private int mCurrentPosition;

		public MainActivity()
		{
			mModel = new FrontPage();
		}

		protected override int MenuSelectedIndex
		{
			// Row 0 in the drawer; clicking it while this screen is shown does nothing.
			get { return 0; }
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			// Resolves to BaseActivity.SetContentView, so the layout lands inside the drawer's
			// content area.
			SetContentView(Resource.Layout.frontpage_view);

			mExerciseView = FindViewById<ExerciseView>(Resource.Id.frontpage_content_exercise_view);

			var viewPager = mExerciseView.ViewPager;

			mAdapter = new ExercisePagerAdapter(this);
			viewPager.Adapter = mAdapter;
			// An offscreen limit equal to the page count keeps every page alive instead of
			// recreating pages while swiping.
			viewPager.OffscreenPageLimit = mAdapter.Count;
			// A 20 dip gap between pages, for example 40 px at density 2.0.
			viewPager.PageMargin = Utils.ConvertDip2Pixels(20);
			viewPager.SetClipChildren(false);

			Title = mModel.Title;
			FindViewById<TextView>(Resource.Id.frontpage_content_text_block).Text = mModel.Top;
			FindViewById<TextView>(Resource.Id.frontpage_content_text).Text = mModel.Paragraph;
			FindViewById<TextView>(Resource.Id.frontpage_content_text_swipe).Text = mModel.ParagraphTwo;

			mPageControlOne = FindViewById<ImageView>(Resource.Id.pager_first_dot);
			mPageControlTwo = FindViewById<ImageView>(Resource.Id.pager_second_dot);
		}

		protected override void OnResume()
		{
			base.OnResume();

			mAdapter.ExerciseSelected += Adapter_ExerciseSelected;
			mExerciseView.Scrolled += OnExerciseViewScrolled;
		}

		private void OnExerciseViewScrolled(int index)
		{
			// Ignores repeated reports for the page already shown, so the dot images are only
			// reset on a real change.
			if (index == mCurrentPosition)
			{
                return;
			}

			mCurrentPosition = index;

			// There are only two dots: page 0 lights the first, and any other index lights the
			// second.
			if (mCurrentPosition == 0)
			{
				mPageControlOne.SetImageResource(Resource.Drawable.pager_dot_on);
				mPageControlTwo.SetImageResource(Resource.Drawable.pager_dot_off);
			}
			else
			{
				mPageControlOne.SetImageResource(Resource.Drawable.pager_dot_off);
				mPageControlTwo.SetImageResource(Resource.Drawable.pager_dot_on);
			}
		}

		protected override void OnPause()
		{
			base.OnPause();

			mAdapter.ExerciseSelected -= Adapter_ExerciseSelected;
			mExerciseView.Scrolled -= OnExerciseViewScrolled;
		}

		private void Adapter_ExerciseSelected(int position)
		{
			// Positions other than 0 and 1 are ignored.
			switch (position)
			{
				case 0:
					System.GC.Collect();
					StartActivity(typeof(ExerciseSlipActivity));
					break;
				case 1:
					System.GC.Collect();
					StartActivity(typeof(ExerciseMaerkInfoActivity));
					break;
			}
		}
	}
}
