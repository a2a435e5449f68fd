/*
 * Plays a branching sequence of audio clips in landscape, where the listener answers each clip
 * with yes or no to choose the next one. The position in the sequence is a Journey value.
 * OnYesClicked and OnNoClicked move that value and call PlayNext, which loads the clip from assets
 * into the single MediaPlayer and starts a timer after which answers are accepted again.
 * OnCompletion also enables answers. After the closing clips, or when the device is turned to
 * portrait, GoToFront releases the player and returns to MainActivity. The play button toggles
 * playback through PlayAction, and OnPause pauses it.
 */
using Android.App;
using Android.Media;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content.PM;
using Android.Content.Res;

using Lib.ViewModels;
using System;
using System.Threading;
using Lib.Localization;
using System.Globalization;

namespace MentalAid.Activities
{
	[Activity]
	public class ExerciseMaerkActivity : Activity, MediaPlayer.IOnCompletionListener
	{
		/// <summary>
		/// Supplies the texts shown on the screen's labels.
		/// </summary>
		readonly MaerkPlayer mModel;
		/// <summary>
		/// One player is reused for every clip. It becomes null once GoToFront or a no answer at
		/// Nine releases it.
		/// </summary>
		MediaPlayer mMediaPlayer;
		OrientationManager mOrientationManager;

		/// <summary>
		/// Clip being played or about to be played; it starts at One.
		/// </summary>
		Journey mCurrentLocation;

		ImageView mPlay;
		RelativeLayout mYes;
		RelativeLayout mNo;

		/// <summary>
		/// One-shot timer that sets mClickable after the current clip's answer delay.
		/// </summary>
		Timer mClickableTimer;

		/// <summary>
		/// True once any clip has started. Until then the first play tap starts the sequence, and
		/// answers are ignored.
		/// </summary>
		bool mBegan;
		/// <summary>
		/// Gates the yes and no buttons. It is cleared when a clip starts and set again by the
		/// timer or by clip completion.
		/// </summary>
		bool mClickable;
		/// <summary>
		/// Set when a clip finishes. The play button then does nothing until an answer starts the
		/// next clip.
		/// </summary>
		bool mFinishedPlaying;
		/// <summary>
		/// Tells PlayAction whether a tap should pause or resume.
		/// </summary>
		bool mPlaying;

		public ExerciseMaerkActivity()
		{
			mModel = new MaerkPlayer();
			mCurrentLocation = Journey.One;
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);	

			// The sensor chooses between the two landscape sides. Turning to portrait is handled
			// by the orientation manager instead.
			RequestedOrientation = ScreenOrientation.SensorLandscape;
			// From KitKat on, the immersive sticky flags hide the status and navigation bars;
			// older versions only get the fullscreen window flag.
			if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
			{
				var uiOptions = SystemUiFlags.Fullscreen | SystemUiFlags.HideNavigation | SystemUiFlags.ImmersiveSticky;
				Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;
			}
			else
			{
				Window.AddFlags(WindowManagerFlags.Fullscreen);
			}

			SetContentView(Resource.Layout.ExerciseMaerkView);

			FindViewById<TextView>(Resource.Id.No).Text = mModel.No;
			FindViewById<TextView>(Resource.Id.Yes).Text = mModel.Yes;
			FindViewById<TextView>(Resource.Id.Top).Text = mModel.Top;
			FindViewById<TextView>(Resource.Id.Duration).Text = mModel.Duration;
			FindViewById<TextView>(Resource.Id.PaymentWallText).Text = mModel.TurnAround;

			mPlay = FindViewById<ImageView>(Resource.Id.Play);
			mNo = FindViewById<RelativeLayout>(Resource.Id.NoHolder);
			mYes = FindViewById<RelativeLayout>(Resource.Id.YesHolder);

			// Created here, but it only listens between OnResume and OnPause.
			mOrientationManager = new OrientationManager(this);
			mOrientationManager.OrientationChanged += OrientationChanged;

			mMediaPlayer = new MediaPlayer();
			mMediaPlayer.SetOnCompletionListener(this);
		}

		protected override void OnResume()
		{
			base.OnResume();

			// Handlers are attached on every resume and detached on every pause, so each tap
			// reaches each handler once.
			mPlay.Click += PlayAction;
			mNo.Click += OnNoClicked;
			mYes.Click += OnYesClicked;

			mOrientationManager.Enable();
		}

		protected override void OnPause()
		{
			base.OnPause();

			mPlay.Click -= PlayAction;
			mNo.Click -= OnNoClicked;
			mYes.Click -= OnYesClicked;

			mOrientationManager.Disable();

			// The player can already be null here after GoToFront or a no answer at Nine.
			if (mMediaPlayer != null && mMediaPlayer.IsPlaying)
			{

				mMediaPlayer.Pause();
				mPlaying = false;

			}

			// Set even if nothing was playing, so the button shows play on return.
			mPlay.SetImageResource(Resource.Drawable.btn_play);

		}

		/// <summary>
		/// Pausing keeps the player's position and resuming calls Start on it. The very first tap
		/// plays clip One through PlayNext.
		/// </summary>
		void PlayAction(object sender, EventArgs e)
		{
		
			if (mFinishedPlaying) return;
		
		    if (mPlaying)
			{
				mPlaying = false;
				mMediaPlayer.Pause();
				mPlay.SetImageResource(Resource.Drawable.btn_play);
			}
			else {
				mPlay.SetImageResource(Resource.Drawable.btn_pause);
				if (!mBegan)
				{
					PlayNext();
				}
				else {
					if (mFinishedPlaying) return;
					mMediaPlayer.Start();
				}

				mPlaying = true;
				mBegan = true;
			}
		}

		/// <summary>
		/// Any reading that maps to portrait leaves the exercise.
		/// </summary>
		void OrientationChanged(OrientationManager.ScreenOrientation orientation)
		{
			if (orientation == OrientationManager.ScreenOrientation.Portrait)
			{
				GoToFront();
			}
		}

		/// <summary>
		/// Stop leaves the player stopped; PlayNext resets it before loading another clip. Seven,
		/// Eight and Eleven have no answer after them, so the exercise ends when they finish.
		/// </summary>
		public void OnCompletion(MediaPlayer mp)
		{
			mMediaPlayer.Stop();

			switch(mCurrentLocation) {
				case Journey.Seven:
				case Journey.Eight:
				case Journey.Eleven:
					GoToFront();
					break;
			}

			System.Console.WriteLine("Finished playing");

			mFinishedPlaying = true;

			// Answers become possible at the end of a clip, even for clips that have no timer.
			mClickable = true;
			mPlaying = false;
		}

		/// <summary>
		/// Releases the player, then opens MainActivity with ClearTask and NewTask so the task is
		/// cleared and this activity is not kept behind it. The try block keeps a player error from
		/// stopping the navigation.
		/// </summary>
		void GoToFront()
		{
			if (mMediaPlayer != null) {
				try
				{
					mMediaPlayer.Stop();
					mMediaPlayer.Reset();
					mMediaPlayer.Release();
					mMediaPlayer = null; mPlaying = false;
				} catch (Exception e) {
					Console.WriteLine(e);
				}
			}

			var intent = new Android.Content.Intent(this, typeof(MainActivity));
			intent.SetFlags(Android.Content.ActivityFlags.ClearTop | Android.Content.ActivityFlags.NewTask);
			intent.AddFlags(Android.Content.ActivityFlags.ClearTop | Android.Content.ActivityFlags.ClearTask | Android.Content.ActivityFlags.NewTask);
			System.GC.Collect();
			this.StartActivity(intent);
		}

		/// <summary>
		/// Moves to the clip that follows a yes answer; for example, Two goes to Four and Four goes
		/// to Six. Seven, Eight, Eleven and End have no case, so shouldPlayNext stays false and
		/// nothing happens.
		/// </summary>
		void OnYesClicked(object sender, EventArgs e)
		{
			if (!mBegan || !mClickable)
			{
				return;
			}

			var shouldPlayNext = false;

			switch (mCurrentLocation)
			{
				case Journey.One:
				case Journey.OneA:
					mCurrentLocation = Journey.Two;
					shouldPlayNext = true;
					break;
				case Journey.Two:
					mCurrentLocation = Journey.Four;
					shouldPlayNext = true;
					break;
				case Journey.Three:
					mCurrentLocation = Journey.Two;
					shouldPlayNext = true;
					break;
				case Journey.Four:
					mCurrentLocation = Journey.Six;
					shouldPlayNext = true;
					break;
				case Journey.Five:
				case Journey.FiveA:
					// Counts yes answers in the Five loop. A yes at Five gives 1 and plays FiveA,
					// and each further yes at FiveA adds one. The fifth yes moves to Nine and
					// resets count to 0.
					count += 1;
					if (count == 5)
					{
						mCurrentLocation = Journey.Nine;
						count = 0;
					}
					else {
						mCurrentLocation = Journey.FiveA;
					}
					shouldPlayNext = true;
					break;
				case Journey.Six:
					mCurrentLocation = Journey.OneA;
					shouldPlayNext = true;
					break;
				case Journey.Nine:
					mCurrentLocation = Journey.OneA;
					shouldPlayNext = true;
					break;
				case Journey.Ten:
					mCurrentLocation = Journey.Six;
					shouldPlayNext = true;
					break;
			}

			if (shouldPlayNext)
			{
				PlayNext();
			}
		}

		/// <summary>
		/// A no answer in Five/FiveA resets count, so only consecutive yes answers count toward the
		/// five.
		/// </summary>
		int count = 0;

		/// <summary>
		/// Moves to the clip that follows a no answer, such as Two to Five or Six to Eight. Seven,
		/// Eight and Eleven close the exercise once they finish playing.
		/// </summary>
		void OnNoClicked(object sender, EventArgs e)
		{
			if (!mBegan || !mClickable)
			{
				return;
			}

			var shouldPlayNext = false;

			switch (mCurrentLocation)
			{
				case Journey.One:
				case Journey.OneA:
					mCurrentLocation = Journey.Three;
					shouldPlayNext = true;
					break;
				case Journey.Two:
					mCurrentLocation = Journey.Five;
					shouldPlayNext = true;
					break;
				case Journey.Three:
					mCurrentLocation = Journey.Seven;
					shouldPlayNext = true;
					break;
				case Journey.Four:
					mCurrentLocation = Journey.Ten;
					shouldPlayNext = true;
					break;
				case Journey.Five:
				case Journey.FiveA:
					mCurrentLocation = Journey.Six;
					count = 0;
					shouldPlayNext = true;
					break;
				case Journey.Six:
					mCurrentLocation = Journey.Eight;
					shouldPlayNext = true;
					break;
				case Journey.Nine:
					mCurrentLocation = Journey.End;
					shouldPlayNext = true;
					// Finish is called before PlayNext; End has no audio file, so PlayNext logs an
					// error and returns without touching the released player.
					mMediaPlayer.Release();
					mMediaPlayer = null;
					this.Finish();
					break;
				case Journey.Ten:
					mCurrentLocation = Journey.Eleven;
					shouldPlayNext = true;
					break;
			}

			if (shouldPlayNext)
			{
				PlayNext();
			}
		}

		/// <summary>
		/// Loads and starts the clip for mCurrentLocation. If there is no asset for it, nothing
		/// changes and answers stay as they were.
		/// </summary>
		void PlayNext()
		{
			System.Console.WriteLine("[{1}] CURRENT LOC: {0}",mCurrentLocation,DateTime.Now.ToString("HH:mm:ss"));

			var descriptor = GetAudioFileDescriptor(mCurrentLocation);
			if (descriptor == null)
			{
				Console.WriteLine("#####  !!!! ERROR !!!! ####");
				return;
			}

			mClickable = false;

			// Reset returns the player to its idle state, which SetDataSource needs. The
			// descriptor is closed once the player has its source.
			mMediaPlayer.Stop();
			mMediaPlayer.Reset();
			mMediaPlayer.SetDataSource(descriptor.FileDescriptor, descriptor.StartOffset, descriptor.Length);
			descriptor.Close();

			// A new timer is created per clip and the previous one is cancelled, so an earlier
			// timer cannot make taps clickable during a later clip.
			mClickableTimer?.Dispose();
			var timeSpan = GetTimeSpan(mCurrentLocation);
			if (timeSpan != null)
			{
				mClickableTimer = new Timer(MakeClickable, null, (TimeSpan)timeSpan, Timeout.InfiniteTimeSpan);
			}			
			// Prepare runs synchronously, so the clip is ready before Start.
			mMediaPlayer.Prepare();
			mMediaPlayer.Start();
			mPlay.SetImageResource(Resource.Drawable.btn_pause);
			mPlaying = true;
			mBegan = true;
			mFinishedPlaying = false;
		}

		/// <summary>
		/// Gives the delay from the start of a clip until answers are accepted, with separate
		/// values when the culture is da-DK. Example: Journey.One waits 1 min 8 s under da-DK and 1
		/// min 27 s otherwise. Seven, Eight, Eleven and End return null, so no timer starts and
		/// only OnCompletion enables answers.
		/// </summary>
		TimeSpan? GetTimeSpan(Journey j)
		{
			var isDk = Equals(TextManager.Current.CurrentCulture, CultureInfo.CreateSpecificCulture("da-DK"));

			switch (j)
			{
				case Journey.One:
					return isDk ? new TimeSpan(0, 1, 08) : new TimeSpan(0, 1, 27);
				case Journey.OneA:
					return isDk ? new TimeSpan(0, 0, 51) : new TimeSpan(0, 0, 51);
				case Journey.Two:
					return isDk ? new TimeSpan(0, 1, 50) : new TimeSpan(0, 2, 10);
				case Journey.Three:
					return isDk ? new TimeSpan(0, 3, 53) : new TimeSpan(0, 4, 28);
				case Journey.Four:
					return isDk ? new TimeSpan(0, 1, 55) : new TimeSpan(0, 2, 15);
				case Journey.Five:
					return isDk ? new TimeSpan(0, 1, 51) : new TimeSpan(0, 2, 30);
				case Journey.FiveA:
					return isDk ? new TimeSpan(0, 0, 31) : new TimeSpan(0, 0, 37);
				case Journey.Six:
					return isDk ? new TimeSpan(0, 1, 01) : new TimeSpan(0, 1, 10);
				case Journey.Nine:
					return isDk ? new TimeSpan(0, 1, 21) : new TimeSpan(0, 1, 47);
				case Journey.Ten:
					return isDk ? new TimeSpan(0, 1, 57) : new TimeSpan(0, 2, 31);
			}

			return null;
		}

		/// <summary>
		/// Runs on a timer thread, not the UI thread, and only sets the flag.
		/// </summary>
		void MakeClickable(object state)
		{
			Console.WriteLine("[{0}] Make clickable", DateTime.Now.ToString("HH:mm:ss"));
			mClickable = true;
		}

		/// <summary>
		/// Builds the asset path from the culture's two-letter language name, e.g.
		/// Audio/da/maerk/5a.mp3 for FiveA in Danish. End has no case and returns null, which
		/// PlayNext logs as an error.
		/// </summary>
		AssetFileDescriptor GetAudioFileDescriptor(Journey j)
		{
			var culture = TextManager.Current.CurrentCulture;

			var path = string.Format("Audio/{0}/maerk/", culture.TwoLetterISOLanguageName);
			AssetFileDescriptor descriptor = null;

			switch (j)
			{
				case Journey.One:
					descriptor = Assets.OpenFd(path + "1.mp3");
					break;
				case Journey.OneA:
					descriptor = Assets.OpenFd(path + "1a.mp3");
					break;
				case Journey.Two:
					descriptor = Assets.OpenFd(path + "2.mp3");
					break;
				case Journey.Three:
					descriptor = Assets.OpenFd(path + "3.mp3");
					break;
				case Journey.Four:
					descriptor = Assets.OpenFd(path + "4.mp3");
					break;
				case Journey.Five:
					descriptor = Assets.OpenFd(path + "5.mp3");
					break;
				case Journey.FiveA:
					descriptor = Assets.OpenFd(path + "5a.mp3");
					break;
				case Journey.Six:
					descriptor = Assets.OpenFd(path + "6.mp3");
					break;
				case Journey.Seven:
					descriptor = Assets.OpenFd(path + "7.mp3");
					break;
				case Journey.Eight:
					descriptor = Assets.OpenFd(path + "8.mp3");
					break;
				case Journey.Nine:
					descriptor = Assets.OpenFd(path + "9.mp3");
					break;
				case Journey.Ten:
					descriptor = Assets.OpenFd(path + "10.mp3");
					break;
				case Journey.Eleven:
					descriptor = Assets.OpenFd(path + "11.mp3");
					break;
			}

			return descriptor;
		}

		/// <summary>
		/// OneA is reached from Six and Nine, and FiveA from repeated yes answers in the Five loop.
		/// End has neither an audio file nor a delay.
		/// </summary>
		enum Journey
		{
			One,
			OneA,
			Two,
			Three,
			Four,
			Five,
			FiveA,
			Six,
			Seven,
			Eight,
			Nine,
			Ten,
			Eleven,
			End
		}
	}
}
