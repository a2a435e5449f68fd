using System;

using Android.Content;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Widget;

namespace MentalAid.Adapters
{
	/// <summary>
	/// Holds the front page's pager of exercise cards and reports the index of the page mostly in
	/// view while it scrolls. The same index is reported repeatedly.
	/// </summary>
	public class ExerciseView : FrameLayout
	{
		public ViewPager ViewPager { get; private set; }

		public event Action<int> Scrolled;

		public ExerciseView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context);
		}

		public ExerciseView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		private void Initialize(Context context)
		{
			ViewPager = new ViewPager(context);
			ViewPager.PageScrolled += (sender, e) => Scrolled?.Invoke((int)(e.Position + e.PositionOffset + 0.5f));
			AddView(ViewPager);
		}
	}
}
