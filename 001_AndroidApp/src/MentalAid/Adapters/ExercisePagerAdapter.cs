/*
 * Builds the pager's pages on demand. Each page is inflated from exercise_card and filled from a
 * FrontPage model made once per adapter. The view is added to the container and also returned as
 * the page's key, and it is removed again when the pager discards it.
 */
using System;

using Android.Content;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;

using Lib.ViewModels;

namespace MentalAid.Adapters
{
	/// <summary>
	/// The exercise cards of the front page: position 0 is Slip, position 1 is Maerk. Tapping a card
	/// raises ExerciseSelected with its position.
	/// </summary>
	public class ExercisePagerAdapter : PagerAdapter
	{
		private readonly Context mContext;
		private readonly FrontPage mModel;

		public event Action<int> ExerciseSelected;

		public ExercisePagerAdapter(Context context)
		{
			mContext = context;
			mModel = new FrontPage();
		}

		public override int Count
		{
			// Fixed at two, so positions are only 0 and 1; the texts below use Slip for 0 and
			// Maerk for every other position.
			get { return 2; }
		}

		public override bool IsViewFromObject(View view, Java.Lang.Object @object)
		{
			// The key returned by InstantiateItem is the view itself, so an identity comparison is
			// the whole test.
			return view == @object;
		}

		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			// Inflated without attaching, because the view is added to the container explicitly
			// below.
			var view = LayoutInflater.From(mContext).Inflate(Resource.Layout.exercise_card, container, false);

			view.FindViewById<TextView>(Resource.Id.exercise_card_title).Text = position == 0 ? mModel.SLIPTitle : mModel.MAERKTitle;
			view.FindViewById<TextView>(Resource.Id.exercise_card_description).Text = position == 0 ? mModel.SLIPDescription : mModel.MAERKDescription;
			// Duration and price lines each join a label shared by both cards, a space and the
			// exercise's own value.
			view.FindViewById<TextView>(Resource.Id.exercise_card_duration).Text = mModel.Duration + " " + (position == 0 ? mModel.SLIPDuration : mModel.MAERKDuration);
			view.FindViewById<TextView>(Resource.Id.exercise_card_price).Text = mModel.Price + " " + (position == 0 ? mModel.SLIPPrice : mModel.MAERKPrice);
			// The lambda captures this page's position; with no subscriber, a tap does nothing.
			view.Click += (sender, e) => ExerciseSelected?.Invoke(position);

			container.AddView(view);

			return view;
		}

		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			// The cast holds because each key is the inflated view.
			container.RemoveView((View)@object);
		}
	}
}
