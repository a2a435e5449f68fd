/*
 * Base for the app's screens, giving each a toolbar, a side navigation drawer and a shared content
 * area. OnCreate reads the overridable properties (orientation, default layout, drawer enabled,
 * selected menu index) and builds the drawer layout. Subclass content is then inflated into a
 * placeholder through SetContentView. Drawer clicks are mapped from menu item type to an activity
 * started with reorder-to-front. The click handler is attached in OnResume and removed in OnPause,
 * which also drops the cached Utils.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using MentalAid.Adapters;

using AlertDialog = Android.Support.V7.App.AlertDialog;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace MentalAid.Activities
{
	public class BaseActivity : AppCompatActivity, View.IOnClickListener
	{
		private DrawerLayout mDrawerLayout;
		private ListView mDrawerList;
		private NavigationDrawerAdapter mDrawerAdapter;
		private ActionBarDrawerToggle mDrawerToggle;
		private FrameLayout mContentPlaceHolder;
		private bool mDrawerEnabled = true;
		/// <summary>
		/// Created lazily by Utils and cleared in OnPause, so the first access after each pause
		/// builds a new instance.
		/// </summary>
		private BaseUtils mUtils = null;

		protected BaseUtils Utils
		{
			get
			{
				if (mUtils == null)
				{
					mUtils = new BaseUtils(this);
				}

				return mUtils;
			}
		}

		/// <summary>
		/// Drawer row of the current screen; -1 means none, so no row matches a click and no row is
		/// marked as current.
		/// </summary>
		protected virtual int MenuSelectedIndex
		{
			get { return -1; }
		}

		/// <summary>
		/// Only OnCreate writes this. It turns it off when the default layout is skipped, so the
		/// later lifecycle methods leave mDrawerToggle and mDrawerList alone, since they stay null.
		/// </summary>
		protected virtual bool DrawerEnabled
		{
			get { return mDrawerEnabled; }
			private set { mDrawerEnabled = value; }
		}

		/// <summary>
		/// False makes SetContentView go straight to the base, with no toolbar, drawer or
		/// placeholder.
		/// </summary>
		protected virtual bool UseDefaultLayout
		{
			get { return true; }
		}

		protected virtual ScreenOrientation RequestScreenOrientation
		{
			get { return ScreenOrientation.Portrait; }
		}

		protected ISharedPreferences Preferences
		{
			// Opens the private preferences file "MentalAid" again on every access.
			get { return GetSharedPreferences("MentalAid", FileCreationMode.Private); }
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			RequestedOrientation = RequestScreenOrientation;
			base.OnCreate(savedInstanceState);

			// SetStatusBarColor only exists from Lollipop on, and it only takes effect once the
			// window is flagged to draw the system bar backgrounds.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
				Window.SetStatusBarColor(Resources.GetColor(Resource.Color.TitleBarBackground));
			}

			if (UseDefaultLayout)
			{
				// Calls the base directly, because this class's SetContentView would inflate into
				// mContentPlaceHolder, which is not found yet.
				base.SetContentView(Resource.Layout.layout_drawer);

				mContentPlaceHolder = FindViewById<FrameLayout>(Resource.Id.layout_content);

				Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
				SetSupportActionBar(toolbar);
				// When a drawer toggle is built below with this toolbar, it installs its own
				// navigation listener. This Finish path therefore applies only when the drawer is
				// disabled.
				toolbar.SetNavigationOnClickListener(this);
				SupportActionBar.SetDisplayHomeAsUpEnabled(true);
				SupportActionBar.SetDisplayShowHomeEnabled(true);

				mDrawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
				mDrawerList = FindViewById<ListView>(Resource.Id.drawer_list);
				mDrawerList.ChoiceMode = ChoiceMode.Single;

				if (DrawerEnabled)
				{
					mDrawerToggle = new ActionBarDrawerToggle(this, mDrawerLayout, toolbar, Resource.String.drawer_bar_accessibility_open, Resource.String.drawer_bar_accessibility_close);
					mDrawerLayout.SetDrawerListener(mDrawerToggle);

					if (MenuSelectedIndex >= 0)
					{
						mDrawerAdapter = new NavigationDrawerAdapter(this, MenuSelectedIndex);
					}
					else
					{
						mDrawerAdapter = new NavigationDrawerAdapter(this);
					}

					mDrawerList.Adapter = mDrawerAdapter;
					// When the adapter has removed the code option, rows after 4 shift up by one.
					// For example, MenuSelectedIndex 6 marks row 5, while index 3 stays at row 3.
					mDrawerList.SetItemChecked(mDrawerAdapter.CodeOptionRemoved && MenuSelectedIndex > 4 ? MenuSelectedIndex - 1 : MenuSelectedIndex, true);
				}
				else
				{
					// Locks the drawer closed so it cannot be swiped open on screens without a
					// drawer.
					mDrawerLayout.SetDrawerLockMode(DrawerLayout.LockModeLockedClosed, mDrawerList);
				}
			}
			else
			{
				DrawerEnabled = false;
			}
		}

		/// <summary>
		/// With no theme, the builder uses the activity's default dialog theme.
		/// </summary>
		protected AlertDialog.Builder AlertDialogBuilder(int? theme = null)
		{
			if (theme.HasValue)
			{
				return new AlertDialog.Builder(this, theme.Value);
			}
			else
			{
				return new AlertDialog.Builder(this);
			}
		}

		protected override void OnPostCreate(Bundle savedInstanceState)
		{
			base.OnPostCreate(savedInstanceState);

			if (DrawerEnabled)
			{
				// Syncs the toggle icon with the drawer's open or closed state once creation,
				// including any state restore, has finished.
				mDrawerToggle.SyncState();
			}
		}

		protected override void OnResume()
		{
			base.OnResume();

			if (DrawerEnabled)
			{
				// Attached here and removed in OnPause, so each resume adds exactly one handler;
				// skipping the removal would stack duplicate handlers.
				mDrawerList.ItemClick += DrawerList_ItemClick;
			}
		}

		protected override void OnPause()
		{
			base.OnPause();

			if (DrawerEnabled)
			{
				mDrawerList.ItemClick -= DrawerList_ItemClick;
			}

			mUtils = null;
		}

		private void DrawerList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			int currentlySelectedIndex = MenuSelectedIndex;

			// Applies the same shift as OnCreate so the click can be compared with the marked row.
			// For example, with index 6 and the option removed, a click at position 5 counts as
			// the current screen.
			if (e.Position > 4 && mDrawerAdapter.CodeOptionRemoved)
			{
				currentlySelectedIndex--;
			}

			if (currentlySelectedIndex == e.Position)
			{
				// Clicking on the row of the currently visible activity - do nothing.
				return;
			}

			NavigationDrawerAdapter.MenuItem menuItem = mDrawerAdapter[e.Position];

			// Item types not listed here do nothing.
			switch (menuItem.Type)
			{
				case Lib.ViewModels.Menu.SlideMenuType.About:
					OpenActivity(typeof(AboutActivity));
					break;
				case Lib.ViewModels.Menu.SlideMenuType.BasicAssumption:
					OpenActivity(typeof(BasicAssumptionsActivity));
					break;
				case Lib.ViewModels.Menu.SlideMenuType.Contact:
					System.GC.Collect();
					OpenActivity(typeof(ContactActivity));
					break;
				case Lib.ViewModels.Menu.SlideMenuType.Education:
					OpenActivity(typeof(EducationActivity));
					break;
				case Lib.ViewModels.Menu.SlideMenuType.FrontPage:
					OpenActivity(typeof(MainActivity));
					break;
				case Lib.ViewModels.Menu.SlideMenuType.GettingStarted:
					OpenActivity(typeof(GettingStartedActivity));
					break;
				case Lib.ViewModels.Menu.SlideMenuType.VideoIntro:
					OpenActivity(typeof(VideoIntroActivity));
					break;
				case Lib.ViewModels.Menu.SlideMenuType.Langauge:
					OpenActivity(typeof(LanguageActivity));
					break;
			}
		}

		/// <summary>
		/// Puts the layout inside the drawer's content frame as a child. Without the default layout
		/// it replaces the whole window content.
		/// </summary>
		protected void SetContentView(int layoutResID)
		{
			if (UseDefaultLayout)
			{
				LayoutInflater.Inflate(layoutResID, mContentPlaceHolder);
			}
			else
			{
				base.SetContentView(layoutResID);
			}
		}

		protected void ResignKeyboard(View view)
		{
			view.ClearFocus();
			// Focus is cleared first, then the keyboard is hidden using the view's window token.
			InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
			imm.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
		}

		protected void OpenActivity(Type type)
		{
			if (mDrawerLayout.IsDrawerOpen(mDrawerList))
			{
				mDrawerLayout.CloseDrawer(mDrawerList);
			}

			Intent intent = new Intent(this, type);
			// Brings an existing instance of that activity to the front instead of creating
			// another one.
			intent.AddFlags(ActivityFlags.ReorderToFront);

			System.GC.Collect();
			StartActivity(intent);
		}

		public void OnClick(View v)
		{
			// The toolbar navigation listener set in OnCreate calls this, closing the current
			// screen.
			Finish();
		}

		protected class BaseUtils
		{
			private Context mContext;

			public BaseUtils(Context context)
			{
				mContext = context;
			}

			public int ConvertDip2Pixels(int dip)
			{
				// ApplyDimension multiplies by screen density, and the cast truncates. For
				// example, 20 dip at density 1.5 gives 30 px, and 3 dip gives 4.5, which becomes
				// 4.
				return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dip, mContext.Resources.DisplayMetrics);
			}
		}
	}
}
