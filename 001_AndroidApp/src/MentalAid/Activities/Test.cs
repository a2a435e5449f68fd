/*
 * Drives a full-screen audio session in which the listener answers yes or no after each clip, and
 * each answer picks the next clip. mCurrentLocation holds the current step, and the click handlers
 * move it through a fixed graph. PlayNext then loads the matching localized asset, restarts the
 * single MediaPlayer and arms a one-shot timer that unlocks answering. Answers stay blocked until
 * playback has begun and either that timer fires or the clip completes. Some final steps, or
 * turning the device to portrait, stop playback and return to MainActivity.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Media;
using Android.Views;
using Android.Widget;
using Lib.ViewModels;
using Android.Content.Res;
using System.Threading.Tasks;
using System.Threading;

namespace MentalAid.Activities
{
    [Activity]
    public class Test : Activity, MediaPlayer.IOnCompletionListener
    {
        /// <summary>
        /// OneA and FiveA are the steps reached when an answer returns to One or repeats Five. End
        /// has no audio file and no timer.
        /// </summary>
        enum Journey
        {
            One, OneA, Two, Three, Four, Five, FiveA, Six, Seven, Eight, Nine, Ten, Eleven, End
        }

        /// <summary>
        /// Supplies the screen's localized labels. It is created in the constructor so that it is
        /// ready before OnCreate fills the views.
        /// </summary>
        readonly Lib.ViewModels.MaerkPlayer mModel;

        MediaPlayer mMediaPlayer;
        OrientationManager mOrientationManager;
        /// <summary>
        /// Starts at One, so the first press of play starts clip 1.
        /// </summary>
        Journey mCurrentLocation = Journey.One;
        ImageView mPlay;
        RelativeLayout mYes;
        RelativeLayout mNo;

        /// <summary>
        /// One-shot timer made by PlayNext that sets mClickable; it is replaced for each new clip.
        /// </summary>
        System.Threading.Timer mClickableTimer;
        /// <summary>
        /// Set by the first play press; until then both answer handlers return without doing
        /// anything.
        /// </summary>
        bool mBegan = false;
        /// <summary>
        /// Answers are accepted only while this is true. It is set by the timer or when a clip
        /// completes, and cleared whenever a new clip starts.
        /// </summary>
        bool mClickable = false;
        /// <summary>
        /// True once the current clip has completed, so that a later play press does not restart
        /// it.
        /// </summary>
        bool mFinishedPlaying = false;

        public Test() : base()
        {
            mModel = new Lib.ViewModels.MaerkPlayer();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);


            // On KitKat and later, the window hides the system bars in sticky immersive mode, so a
            // swipe shows them only briefly. Older versions only get the full-screen window flag.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(Android.Views.SystemUiFlags.ImmersiveSticky | Android.Views.SystemUiFlags.LayoutFullscreen | Android.Views.SystemUiFlags.LayoutHideNavigation | Android.Views.SystemUiFlags.Fullscreen | Android.Views.SystemUiFlags.HideNavigation);
            }
            else
            {
                Window.AddFlags(WindowManagerFlags.Fullscreen);
            }

            SetContentView(Resource.Layout.Test);

            // The views exist only after SetContentView, so the labels are filled here.
            FindViewById<TextView>(Resource.Id.maerk_test_no).Text = mModel.No;
            FindViewById<TextView>(Resource.Id.maerk_test_yes).Text = mModel.Yes;
            FindViewById<TextView>(Resource.Id.maerk_test_top).Text = mModel.Top;
            FindViewById<TextView>(Resource.Id.maerk_test_duration).Text = mModel.Duration;
            FindViewById<TextView>(Resource.Id.maerk_test_turnaround).Text = mModel.TurnAround;

            mPlay = FindViewById<ImageView>(Resource.Id.maerk_test_play);
            mNo = FindViewById<RelativeLayout>(Resource.Id.maerk_test_layout_no);
            mYes = FindViewById<RelativeLayout>(Resource.Id.maerk_test_layout_yes);

            // The manager is switched on in OnResume and off in OnPause; its handler leaves the
            // session when the device turns to portrait.
            mOrientationManager = new OrientationManager(this);
            mOrientationManager.OrientationChanged += this.OrientationChanged;


            // One MediaPlayer serves every clip. This activity is its completion listener, so
            // OnCompletion runs when each clip ends.
            mMediaPlayer = new MediaPlayer();
            mMediaPlayer.SetOnCompletionListener(this);




        }



        protected override async void OnResume()
        {
            base.OnResume();



            // The handlers are attached here and detached in OnPause. Without that removal, each
            // resume would add another subscription and one tap would run a handler twice.
            mPlay.Click += PlayAction;
            mNo.Click += OnNoClicked;
            mYes.Click += OnYesClicked;

            mOrientationManager.Enable();

            await Task.Delay(10000);
            Finish();
        }

        /// <summary>
        /// Detaches the handlers and stops orientation events. It also pauses a playing clip so
        /// that a later play press resumes it from the same spot, and shows the play icon again.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();


            mPlay.Click -= PlayAction;
            mNo.Click -= OnNoClicked;
            mYes.Click -= OnYesClicked;

            mOrientationManager.Disable();

            // The player may already be null here, after GoToFront or a no answer at Nine has
            // released it.
            if (mMediaPlayer != null && mMediaPlayer.IsPlaying)
            {
                mMediaPlayer.Pause();
            }

            mPlay.SetImageResource(Resource.Drawable.Spyt_Audio_Play);
        }

        /// <summary>
        /// Toggles playback. The first press starts the current step through PlayNext. Later
        /// presses pause or resume the same clip, and a press after the clip has finished does not
        /// restart it.
        /// </summary>
        void PlayAction(object sender, EventArgs e)
        {
            if (mMediaPlayer.IsPlaying)
            {
                mMediaPlayer.Pause();
                mPlay.SetImageResource(Resource.Drawable.Spyt_Audio_Play);
            }
            else
            {
                mPlay.SetImageResource(Resource.Drawable.Spyt_Audio_Pause);

                if (!mBegan)
                {
                    PlayNext();
                }
                else
                {
                    if (mFinishedPlaying)
                        return;

                    mMediaPlayer.Start();
                }

                mBegan = true;
            }
        }

        /// <summary>
        /// Turning the device to portrait ends the session and returns to the main screen; other
        /// orientations are ignored.
        /// </summary>
        void OrientationChanged(OrientationManager.ScreenOrientation orientation)
        {
            if (orientation == OrientationManager.ScreenOrientation.Portrait)
            {
                GoToFront();
            }
        }

        /// <summary>
        /// Runs when a clip ends. Steps Seven, Eight and Eleven are final and go back to the main
        /// screen. Every clip end also marks the clip finished and unlocks answering, even if its
        /// timer has not fired yet.
        /// </summary>
        public void OnCompletion(MediaPlayer mp)
        {
            mMediaPlayer.Stop();

            switch (mCurrentLocation)
            {
                case Journey.Seven:
                case Journey.Eight:
                case Journey.Eleven:
                    GoToFront();
                    break;
                    
            }

            Console.WriteLine("Finished playing");
            mFinishedPlaying = true;
            mClickable = true;

        }

        /// <summary>
        /// Stops and releases the player and sets the field to null, so that later null checks see
        /// it is gone. It then starts MainActivity in a new task; ClearTask removes the existing
        /// task first, so this activity is not left behind it.
        /// </summary>
        void GoToFront()
        {
            if (mMediaPlayer != null)
            {
                // Errors from the player, for example when it is in a state that cannot stop, are
                // swallowed so that navigation still happens.
                try
                {
                    mMediaPlayer.Stop();
                    mMediaPlayer.Reset();
                    mMediaPlayer.Release();
                    mMediaPlayer = null;
                }
                catch
                { }
            }


            var intent = new Android.Content.Intent(this, typeof(MainActivity));
            intent.SetFlags(Android.Content.ActivityFlags.NewTask | Android.Content.ActivityFlags.ClearTop);
            intent.AddFlags(Android.Content.ActivityFlags.NewTask | Android.Content.ActivityFlags.ClearTop | Android.Content.ActivityFlags.ClearTask);
            GC.Collect();
            StartActivity(intent);
        }

        /// <summary>
        /// Moves to the step that follows a yes answer and plays it. For example, from Two a yes
        /// goes to Four, and from Six or Nine it returns to OneA. Steps with no case here, such as
        /// Seven, keep their step, so PlayNext replays the same clip.
        /// </summary>
        void OnYesClicked(object sender, EventArgs e)
        {
            if (!mBegan || !mClickable)
                return;

            switch (mCurrentLocation)
            {
                case Journey.One:
                case Journey.OneA:
                    mCurrentLocation = Journey.Two;
                    break;
                case Journey.Two:
                    mCurrentLocation = Journey.Four;
                    break;
                case Journey.Three:
                    mCurrentLocation = Journey.Two;
                    break;
                case Journey.Four:
                    mCurrentLocation = Journey.Six;
                    break;

                case Journey.Five:
                case Journey.FiveA:
                    // Example: after a no at Two reaches Five, yes answers one to four each play
                    // FiveA. The fifth yes brings count to 5, moves to Nine and sets count back to
                    // 0.
                    count++;
                    if (count == 5)
                    {
                        mCurrentLocation = Journey.Nine;
                        count = 0;
                    }
                    else
                    {
                        mCurrentLocation = Journey.FiveA;
                    }
                    break;
                case Journey.Six:
                    mCurrentLocation = Journey.OneA;
                    break;
                case Journey.Nine:
                    mCurrentLocation = Journey.OneA;
                    break;
                case Journey.Ten:
                    mCurrentLocation = Journey.Six;
                    break;

            }

            PlayNext();
        }

        /// <summary>
        /// Counts the consecutive yes answers in the Five/FiveA loop. It is reset when it reaches 5
        /// and by a no answer in the loop.
        /// </summary>
        int count = 0;
        /// <summary>
        /// Moves to the step that follows a no answer and plays it. For example, One or OneA goes
        /// to Three, and Three goes to Seven, whose completion ends the session.
        /// </summary>
        void OnNoClicked(object sender, EventArgs e)
        {
            if (!mBegan || !mClickable)
                return;

            switch (mCurrentLocation)
            {
                case Journey.One:
                case Journey.OneA:
                    mCurrentLocation = Journey.Three;
                    break;
                case Journey.Two:
                    mCurrentLocation = Journey.Five;
                    break;
                case Journey.Three:
                    mCurrentLocation = Journey.Seven;
                    break;
                case Journey.Four:
                    mCurrentLocation = Journey.Ten;
                    break;

                case Journey.Five:
                case Journey.FiveA:
                    mCurrentLocation = Journey.Six;
                    count = 0;
                    break;
                case Journey.Six:
                    mCurrentLocation = Journey.Eight;
                    break;
                // A no at Nine ends the session: the player is released and cleared before Finish.
                // PlayNext then returns early because End has no audio file, so the released
                // player is never touched.
                case Journey.Nine:
                    mCurrentLocation = Journey.End;
                    mMediaPlayer.Release();
                    mMediaPlayer = null;
                    Finish();
                    break;
                case Journey.Ten:
                    mCurrentLocation = Journey.Eleven;
                    break;


            }

            PlayNext();
        }

        /// <summary>
        /// Loads the audio for mCurrentLocation, starts it and resets the answer state. If no asset
        /// is mapped for the step, as with End, it returns before using the player.
        /// </summary>
        void PlayNext()
        {
            Console.WriteLine("[{1}] CURRENT LOC: {0}", mCurrentLocation, DateTime.Now.ToString("HH:mm:ss"));

            var descriptor = GetAudioFileDescriptor(mCurrentLocation);
            if (descriptor == null)
                return;

            // Stop and Reset bring the player back to its idle state, which is the only state in
            // which SetDataSource is accepted.
            mMediaPlayer.Stop();
            mMediaPlayer.Reset();
            mMediaPlayer.SetDataSource(descriptor.FileDescriptor, descriptor.StartOffset, descriptor.Length);
            // Closing the descriptor is allowed as soon as SetDataSource has returned.
            descriptor.Close();

            // The previous clip's timer must not unlock this clip's answers.
            mClickableTimer?.Dispose();
            var ts = this.GetTimeSpan(mCurrentLocation);
            // Steps without a delay, namely Seven, Eight and Eleven, get no timer, so their
            // answers unlock only when the clip completes.
            if (ts != null)
            {
                // An infinite period makes the timer fire only once, on a thread-pool thread,
                // after ts has passed.
                mClickableTimer = new Timer(MakeClickable, null, ts.Value, Timeout.InfiniteTimeSpan);
            }

            // Prepare runs synchronously, so Start plays a loaded clip. The flags are cleared
            // afterwards so that the previous clip's state does not carry over to this one.
            mMediaPlayer.Prepare();
            mMediaPlayer.Start();
            mClickable = false;
            mFinishedPlaying = false;
        }

        /// <summary>
        /// Returns how long after a clip starts answering becomes possible, with one value for the
        /// da-DK culture and another for every other culture. For example, step One waits 1 min 8 s
        /// (68 s) in Danish and 87 s otherwise. Steps with no case return null and get no timer.
        /// </summary>
        TimeSpan? GetTimeSpan(Journey j)
        {
            // CultureInfo equality compares the culture name, so any other culture, including the
            // neutral da, uses the second value of each pair.
            var isDk = object.Equals(Lib.Localization.TextManager.Current.CurrentCulture, System.Globalization.CultureInfo.CreateSpecificCulture("da-DK"));

            switch (j)
            {
                case Journey.One:
                    return (isDk ? new TimeSpan(0, 1, 8) : TimeSpan.FromSeconds(87));
                case Journey.OneA:
                    return (isDk ? new TimeSpan(0, 0, 51) : new TimeSpan(0, 0, 51));
                case Journey.Two:
                    return (isDk ? new TimeSpan(0, 1, 50) : TimeSpan.FromSeconds(130));

                case Journey.Three:
                    return (isDk ? new TimeSpan(0, 3, 53) : TimeSpan.FromSeconds(268));

                case Journey.Four:
                    return (isDk ? new TimeSpan(0, 1, 55) : TimeSpan.FromSeconds(135));

                case Journey.Five:
                    return (isDk ? new TimeSpan(0, 1, 51) : TimeSpan.FromSeconds(150));
                case Journey.FiveA:
                    return (isDk ? new TimeSpan(0, 0, 31) : new TimeSpan(0, 0, 31 + 6));

                case Journey.Six:
                    return (isDk ? new TimeSpan(0, 1, 1) : TimeSpan.FromSeconds(70));

                case Journey.Nine:
                    return (isDk ? new TimeSpan(0, 1, 21) : TimeSpan.FromSeconds(107));

                case Journey.Ten:
                    return (isDk ? new TimeSpan(0, 1, 57) : TimeSpan.FromSeconds(151));
            }

            return null;
        }

        /// <summary>
        /// Timer callback. It runs off the UI thread and only sets the flag that the answer
        /// handlers read.
        /// </summary>
        void MakeClickable(object state)
        {
            Console.WriteLine("[{0}] Make clickable", DateTime.Now.ToString("HH:mm:ss"));
            mClickable = true;
        }

        /// <summary>
        /// Opens the asset for a step from a folder chosen by the current culture's two-letter
        /// language code. For example, with da-DK, step FiveA opens Audio/da/maerk/5a.mp3. End has
        /// no case and yields null.
        /// </summary>
        AssetFileDescriptor GetAudioFileDescriptor(Journey j)
        {
            var culture = Lib.Localization.TextManager.Current.CurrentCulture;
            var baseName = string.Format("Audio/{0}/maerk/", culture.TwoLetterISOLanguageName);
            AssetFileDescriptor descriptor = null;

            switch (j)
            {
                case Journey.One:
                    descriptor = this.Assets.OpenFd(baseName + "1.mp3");
                    break;
                case Journey.OneA:
                    descriptor = this.Assets.OpenFd(baseName + "1a.mp3");
                    break;
                case Journey.Two:
                    descriptor = this.Assets.OpenFd(baseName + "2.mp3");
                    break;
                case Journey.Three:
                    descriptor = this.Assets.OpenFd(baseName + "3.mp3");
                    break;
                case Journey.Four:
                    descriptor = this.Assets.OpenFd(baseName + "4.mp3");
                    break;
                case Journey.Five:
                    descriptor = this.Assets.OpenFd(baseName + "5.mp3");
                    break;
                case Journey.FiveA:
                    descriptor = this.Assets.OpenFd(baseName + "5a.mp3");
                    break;
                case Journey.Six:
                    descriptor = this.Assets.OpenFd(baseName + "6.mp3");
                    break;
                case Journey.Seven:
                    descriptor = this.Assets.OpenFd(baseName + "7.mp3");
                    break;
                case Journey.Eight:
                    descriptor = this.Assets.OpenFd(baseName + "8.mp3");
                    break;
                case Journey.Nine:
                    descriptor = this.Assets.OpenFd(baseName + "9.mp3");
                    break;
                case Journey.Ten:
                    descriptor = this.Assets.OpenFd(baseName + "10.mp3");
                    break;
                case Journey.Eleven:
                    descriptor = this.Assets.OpenFd(baseName + "11.mp3");
                    break;
            }

            return descriptor;
        }
    }
}
