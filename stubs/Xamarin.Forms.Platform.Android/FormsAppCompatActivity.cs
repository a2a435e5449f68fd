// Stands in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: shows the application's pages, keeps their appearing state, raises the alerts they ask for, and tells the application of start, sleep and resume.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Support.V7.App;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        Application mApplication;
        bool mStarted, mSleeping, mSyncPosted;
        List<Page> mShown = new List<Page>();

        /// <summary>Open alerts, action sheets and prompts, the newest last.</summary>
        internal readonly List<Dialog> Dialogs = new List<Dialog>();
        /// <summary>Pages shown over the main page (popups), the newest last.</summary>
        internal readonly List<Page> Overlays = new List<Page>();
        internal Application FormsApplication => mApplication;

        protected void LoadApplication(Application application)
        {
            mApplication = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            SetContentView(new FormsView(this));

            // Alerts, action sheets and prompts only go into Dialogs, for FormsView to show as
            // screen text, whereas the real activity opens Android AlertDialogs for them.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Open(page, new Dialog(this, args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Open(page, new Dialog(this, args)));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => Open(page, new Dialog(this, args)));

            application.DescendantAdded += (s, e) => { Enable(e.Element); PostSync(); };
            application.DescendantRemoved += (s, e) => PostSync();
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage)) { EnableTree(application.MainPage); PostSync(); }
            };
            application.PageAppearing += (s, page) =>
            {
                if (page.Parent != application || page == application.MainPage || Overlays.Contains(page)) return;
                Overlays.Add(page);
                EnableTree(page);
                page.DescendantAdded += (o, e) => Enable(e.Element);
            };
            application.PageDisappearing += (s, page) => Overlays.Remove(page);
            EnableTree(application.MainPage);
            Sync();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (mApplication == null || mStarted) return;
            mStarted = true;
            mApplication.SendStart();
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (!mStarted) return;
            mSleeping = true;
            mApplication.SendSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!mSleeping) return;
            mSleeping = false;
            mApplication.SendResume();
        }

        protected override void OnDestroy()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            base.OnDestroy();
        }

        /// <summary>Back closes the open dialog, then the menu, then what the pages take; else the activity.</summary>
        public override void OnBackPressed()
        {
            if (Dialogs.Count > 0) Dialogs.Last().Answer(null);
            else if (mApplication?.MainPage is FlyoutPage flyout && flyout.IsPresented) flyout.IsPresented = false;
            else if (mApplication?.MainPage?.SendBackButtonPressed() != true) base.OnBackPressed();
        }

        void Open(Page page, Dialog dialog)
        {
            // Only the pages of this activity's application show their alerts here.
            Element root = page;
            while (root.Parent != null) root = root.Parent;
            if (root != mApplication) return;
            AndroidPlatformServices.Post(global::Android.Emulator.Phone.Current, () => Dialogs.Add(dialog));
        }

        /// <summary>An element with a renderer is platform-enabled; a web view gets its renderer.</summary>
        static void Enable(Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled) visual.IsPlatformEnabled = true;
            if (element is WebView web) WebViewRenderer.Attach(web);
        }

        static void EnableTree(Element element)
        {
            if (element == null) return;
            Enable(element);
            foreach (var descendant in element.Descendants()) Enable(descendant);
        }

        void PostSync()
        {
            if (mSyncPosted) return;
            mSyncPosted = true;
            AndroidPlatformServices.Post(global::Android.Emulator.Phone.Current, Sync);
        }

        /// <summary>The pages on screen appear, the pages that left it disappear, as Android's page renderers make them.</summary>
        void Sync()
        {
            mSyncPosted = false;
            var shown = new List<Page>();
            void Add(Page page)
            {
                if (page == null) return;
                shown.Add(page);
                switch (page)
                {
                    case FlyoutPage flyout:
                        Add(flyout.Flyout);
                        Add(flyout.Detail);
                        break;
                    case IPageContainer<Page> container:
                        Add(container.CurrentPage);
                        break;
                }
            }
            Add(mApplication.MainPage);
            foreach (var page in mShown.Except(shown).Reverse()) page.SendDisappearing();
            foreach (var page in shown.Except(mShown)) page.SendAppearing();
            mShown = shown;
        }
    }
}
