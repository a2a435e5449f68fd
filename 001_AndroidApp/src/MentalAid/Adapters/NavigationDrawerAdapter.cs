using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Views;
using Android.Widget;

using Lib.Utils;
using Lib.ViewModels;

namespace MentalAid.Adapters
{
	/// <summary>
	/// Rows of the side menu, in the order of Menu.SlideMenuType. The Code row has no menu type and
	/// is left out, so every row after index 4 sits one place higher than in the full menu.
	/// </summary>
	public class NavigationDrawerAdapter : BaseAdapter<NavigationDrawerAdapter.MenuItem>
	{
		private readonly Context mContext;
		private readonly List<MenuItem> mItems;
		private readonly int mSelectedIndex;

		public NavigationDrawerAdapter(Context context) : this(context, -1)
		{
		}

		public NavigationDrawerAdapter(Context context, int selectedIndex)
		{
			mContext = context;
			mSelectedIndex = selectedIndex;

			var menu = new Menu();
			mItems = EnumUtil.GetValues<Menu.SlideMenuType>().Select(type => new MenuItem(type, menu.GetTitle(type))).ToList();
		}

		public bool CodeOptionRemoved
		{
			get { return true; }
		}

		public override MenuItem this[int position]
		{
			get { return mItems[position]; }
		}

		public override int Count
		{
			get { return mItems.Count; }
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = convertView ?? LayoutInflater.From(mContext).Inflate(Resource.Layout.drawer_row, parent, false);

			view.FindViewById<TextView>(Resource.Id.drawer_row_title).Text = mItems[position].Title;
			view.Activated = position == (CodeOptionRemoved && mSelectedIndex > 4 ? mSelectedIndex - 1 : mSelectedIndex);

			return view;
		}

		public class MenuItem : Java.Lang.Object
		{
			public MenuItem(Menu.SlideMenuType type, string title)
			{
				Type = type;
				Title = title;
			}

			public Menu.SlideMenuType Type { get; private set; }

			public string Title { get; private set; }
		}
	}
}
