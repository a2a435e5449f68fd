// Stands in for the Xamarin Android Support libraries the apps call: AppCompat activity and toolbar, DrawerLayout, ViewPager.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.App
{
    using View = Android.Views.View;

    public class AppCompatActivity : Activity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
            if (toolbar != null) toolbar.Title = Title;
        }

        internal override void OnTitleChanged(string title)
        {
            if (SupportActionBar != null) SupportActionBar.Toolbar.Title = title;
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar(Android.Support.V7.Widget.Toolbar toolbar) { Toolbar = toolbar; }
        internal Android.Support.V7.Widget.Toolbar Toolbar { get; }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => Toolbar.ShowsNavigation = showHomeAsUp;
        /// <summary>
        /// Ignored here; in the support library it shows or hides the bar's home element.
        /// </summary>
        public void SetDisplayShowHomeEnabled(bool showHome) { }
    }

    /// <summary>Takes over the toolbar's navigation button: it opens and closes the drawer.</summary>
    public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener, View.IOnClickListener
    {
        readonly Android.Support.V4.Widget.DrawerLayout mDrawer;
        readonly Android.Support.V7.Widget.Toolbar mToolbar;

        /// <summary>
        /// The two content description resources are ignored; the support library announces them
        /// for accessibility when the drawer opens and closes.
        /// </summary>
        public ActionBarDrawerToggle(Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, Android.Support.V7.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            mDrawer = drawerLayout;
            mToolbar = toolbar;
            toolbar.SetNavigationOnClickListener(this);
        }

        /// <summary>Shows the drawer icon on the toolbar (the "hamburger").</summary>
        public void SyncState() => mToolbar.NavigationIcon = "≡";

        void View.IOnClickListener.OnClick(View v)
        {
            var drawer = mDrawer.DrawerView;
            if (mDrawer.IsDrawerOpen(drawer)) mDrawer.CloseDrawer(drawer);
            else mDrawer.OpenDrawer(drawer);
        }

        /// <summary>
        /// Both are empty here, whereas the support library's toggle updates its indicator and
        /// content description in them.
        /// </summary>
        public virtual void OnDrawerOpened(View drawerView) { }
        public virtual void OnDrawerClosed(View drawerView) { }
    }

    public class AlertDialog : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) : this(context, 0) { }
            /// <summary>
            /// The theme resource is ignored; the support library builds its dialogs with it.
            /// </summary>
            public Builder(Context context, int themeResId) { Context = context; }
            public Context Context { get; }
        }
    }
}

namespace Android.Support.V7.Widget
{
    using View = Android.Views.View;

    public class Toolbar : ViewGroup
    {
        View.IOnClickListener mNavigationListener;

        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Title { get; set; }
        internal bool ShowsNavigation { get; set; }
        internal string NavigationIcon { get; set; } = "<";

        public void SetNavigationOnClickListener(View.IOnClickListener listener) => mNavigationListener = listener;

        internal void NavigationClick() => mNavigationListener?.OnClick(this);

        internal override string ShownText => "# " + (ShowsNavigation ? NavigationIcon + " " : "") + Title;
    }
}

namespace Android.Support.V4.Widget
{
    using View = Android.Views.View;

    /// <summary>Its child with layout_gravity start/left/end/right is the drawer; the others are the content.</summary>
    public class DrawerLayout : ViewGroup
    {
        public const int LockModeUnlocked = 0;
        public const int LockModeLockedClosed = 1;

        readonly List<IDrawerListener> mListeners = new List<IDrawerListener>();
        /// <summary>
        /// One open flag and one lock mode serve the whole layout, whereas the support library
        /// keeps them per drawer, so a start drawer and an end drawer open and lock separately.
        /// </summary>
        bool mOpen;
        int mLockMode;

        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public interface IDrawerListener
        {
            void OnDrawerOpened(View drawerView);
            void OnDrawerClosed(View drawerView);
        }

        internal View DrawerView => Enumerable.Range(0, ChildCount).Select(GetChildAt).FirstOrDefault(IsDrawer);
        internal View OpenDrawerView => mOpen ? DrawerView : null;

        static bool IsDrawer(View v) => v.LayoutAttributes.TryGetValue("layout_gravity", out var g)
            && g.Split('|').Any(p => p == "start" || p == "left" || p == "end" || p == "right");

        View CheckDrawer(View drawerView) => drawerView != null && drawerView.Parent == this && IsDrawer(drawerView) ? drawerView
            : throw new ArgumentException("View " + drawerView + " is not a sliding drawer");

        public void SetDrawerListener(IDrawerListener listener) { mListeners.Clear(); if (listener != null) mListeners.Add(listener); }
        public void AddDrawerListener(IDrawerListener listener) => mListeners.Add(listener);

        public void SetDrawerLockMode(int lockMode, View drawerView)
        {
            CheckDrawer(drawerView);
            mLockMode = lockMode;
            if (lockMode == LockModeLockedClosed) CloseDrawer(drawerView);
        }

        public bool IsDrawerOpen(View drawer) => CheckDrawer(drawer) != null && mOpen;

        public void OpenDrawer(View drawerView)
        {
            CheckDrawer(drawerView);
            // A drawer locked closed stays shut here even when opened from code; the support
            // library blocks only the user's gesture and still opens it programmatically.
            if (mOpen || mLockMode == LockModeLockedClosed) return;
            mOpen = true;
            foreach (var l in mListeners.ToList()) l.OnDrawerOpened(drawerView);
        }

        public void CloseDrawer(View drawerView)
        {
            CheckDrawer(drawerView);
            if (!mOpen) return;
            mOpen = false;
            foreach (var l in mListeners.ToList()) l.OnDrawerClosed(drawerView);
        }

        internal override IEnumerable<View> ShownChildren => Enumerable.Range(0, ChildCount).Select(GetChildAt).Where(c => !IsDrawer(c) || mOpen);
    }
}

namespace Android.Support.V4.View
{
    using View = Android.Views.View;

    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException("Required method instantiateItem was not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => throw new NotSupportedException("Required method destroyItem was not overridden");
    }

    /// <summary>Shows one page of its adapter at a time; a swipe moves to the neighbouring page.</summary>
    public class ViewPager : ViewGroup
    {
        PagerAdapter mAdapter;
        readonly Dictionary<int, Java.Lang.Object> mItems = new Dictionary<int, Java.Lang.Object>();

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Ignored here, because the Adapter setter instantiates every page; the support library
        /// keeps only this many pages on each side of the current one.
        /// </summary>
        public int OffscreenPageLimit { get; set; } = 1;
        public int PageMargin { get; set; }
        public int CurrentItem { get; private set; }

        public event EventHandler<PageScrolledEventArgs> PageScrolled;
        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public PagerAdapter Adapter
        {
            get => mAdapter;
            set
            {
                foreach (var item in mItems) mAdapter.DestroyItem(this, item.Key, item.Value);
                mItems.Clear();
                mAdapter = value;
                CurrentItem = 0;
                if (mAdapter != null) for (var i = 0; i < mAdapter.Count; i++) mItems[i] = mAdapter.InstantiateItem(this, i);
            }
        }

        public void SetCurrentItem(int item, bool smoothScroll) => SwipeTo(item);

        internal void SwipeTo(int item)
        {
            // Out-of-range items are ignored here; the support library clamps them to the first or
            // last page.
            if (mAdapter == null || item < 0 || item >= mAdapter.Count || item == CurrentItem) return;
            var from = CurrentItem;
            // The pages scroll past: scroll events report the page at the left edge, then the page settles.
            PageScrolled?.Invoke(this, new PageScrolledEventArgs(Math.Min(from, item), 0.5f, 0));
            CurrentItem = item;
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
            PageScrolled?.Invoke(this, new PageScrolledEventArgs(item, 0f, 0));
        }

        internal override IEnumerable<View> ShownChildren => mItems.TryGetValue(CurrentItem, out var current)
            ? Enumerable.Range(0, ChildCount).Select(GetChildAt).Where(c => mAdapter.IsViewFromObject(c, current)) : Enumerable.Empty<View>();

        public class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels) { Position = position; PositionOffset = positionOffset; PositionOffsetPixels = positionOffsetPixels; }
            public int Position { get; }
            public float PositionOffset { get; }
            public int PositionOffsetPixels { get; }
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }
}
