/*
 * Lets the user pick Danish or English by tapping a flag, and shows the save button only when the
 * pick differs from the current culture. Saving stores the culture name in the "app" shared
 * preferences, sets it on TextManager and in the resource configuration, and restarts this
 * activity in a cleared task. SetFlags runs on each resume and resets the flags and the selection
 * from the current culture.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content;

using MentalAid.Activities;
using Lib.ViewModels;
using Lib.Localization;
using Android.Views;
using System;
using System.Globalization;

namespace MentalAid
{
	[Activity(Label = "LanguageActivity")]
	public class LanguageActivity : BaseActivity
	{
		readonly Lib.ViewModels.Language mModel;

		/// <summary>
		/// Culture name read in SetFlags, e.g. "da-DK"; it is compared case-insensitively.
		/// </summary>
		string mCurrentLanguage;

		ImageView mDanishButton;
		ImageView mEnglishButton;

		/// <summary>
		/// Holds the selection until it is saved; false means English.
		/// </summary>
		bool mDidSelectDanish;
		Button mSave;

		public LanguageActivity()
		{
			mModel = new Lib.ViewModels.Language();
		}

		protected override int MenuSelectedIndex => 8;

		protected override void OnCreate(Bundle savedInstanceState)
		{


			base.OnCreate(savedInstanceState);
			Title = mModel.Title;
			SetContentView(Resource.Layout.LanguageView);


			mDanishButton = FindViewById<ImageView>(Resource.Id.DanishButton);
			mEnglishButton = FindViewById<ImageView>(Resource.Id.EnglishButton);
			mSave = FindViewById<Button>(Resource.Id.SaveButton);
			mSave.Text = mModel.SaveChanges;
			mSave.Visibility = ViewStates.Gone;
			FindViewById<TextView>(Resource.Id.LanguageTop).Text = mModel.Top;
		}

		protected override void OnResume()
		{
			base.OnResume();
			mDanishButton.Click += DanishSelected;
			mEnglishButton.Click += EnglishSelected;
			mSave.Click += Save;

			SetFlags();

		}

		protected override void OnPause()
		{
			base.OnPause();
			mDanishButton.Click -= DanishSelected;
			mEnglishButton.Click -= EnglishSelected;
			mSave.Click -= Save;
		}

		public void Save(object sender, EventArgs e)
		{
			// Writes the culture under app_culture and commits it synchronously before the
			// restart.
			var prefs = this.GetSharedPreferences("app", FileCreationMode.Private);

			var editor = prefs.Edit();
			Java.Util.Locale locale = null;
			if (mDidSelectDanish)
			{
				TextManager.Current.CurrentCulture = CultureInfo.CreateSpecificCulture("da-DK");
				editor.PutString("app_culture", "da-DK");
				locale = new Java.Util.Locale("da");
			}
			else {
				TextManager.Current.CurrentCulture = CultureInfo.CreateSpecificCulture("en-GB");
				editor.PutString("app_culture", "en-GB");
				locale = new Java.Util.Locale("en");
			}
			editor.Commit();

			// Builds a new configuration with only the locale set and applies it to this context's
			// resources, so Android resources use the chosen language.
			Android.Content.Res.Configuration config = new Android.Content.Res.Configuration();
			config.Locale = locale;
			Resources.UpdateConfiguration(config, Resources.DisplayMetrics);

			// ClearTask and NewTask remove the current activities, leaving the restarted language
			// screen alone in the task.
			var intent = new Android.Content.Intent(this, typeof(LanguageActivity));
			intent.SetFlags(Android.Content.ActivityFlags.ClearTop | Android.Content.ActivityFlags.NewTask);
			intent.AddFlags(Android.Content.ActivityFlags.ClearTop | Android.Content.ActivityFlags.ClearTask | Android.Content.ActivityFlags.NewTask);
			System.GC.Collect();
			this.StartActivity(intent);
		}

		void DanishSelected(object sender, EventArgs e)
		{
			mDanishButton.SetImageResource(Resource.Drawable.flag_da_selected);
			mEnglishButton.SetImageResource(Resource.Drawable.flag_gb);

			mDidSelectDanish = true;

			// Save appears only when the current culture is not Danish, since picking the active
			// language changes nothing.
			if (string.Equals(mCurrentLanguage, "da-dk", StringComparison.OrdinalIgnoreCase))
			{
				mSave.Visibility = ViewStates.Gone;
			}
			else {
				mSave.Visibility = ViewStates.Visible;
			}
		}

		void EnglishSelected(object sender, EventArgs e)
		{
			mDanishButton.SetImageResource(Resource.Drawable.flag_da);
			mEnglishButton.SetImageResource(Resource.Drawable.flag_gb_selected);
			mDidSelectDanish = false;

			// Any culture other than da-DK counts as English here, so Save is shown only when
			// switching away from Danish.
			if (string.Equals(mCurrentLanguage, "da-dk", StringComparison.OrdinalIgnoreCase))
			{
				mSave.Visibility = ViewStates.Visible;
			}
			else {
				mSave.Visibility = ViewStates.Gone;
			}
		}

		void SetFlags()
		{
			mCurrentLanguage = TextManager.Current.CurrentCulture.Name;
			// Any culture other than da-DK is shown with the English flag selected.
			if (string.Equals(mCurrentLanguage, "da-dk", StringComparison.OrdinalIgnoreCase))
			{
				mDanishButton.SetImageResource(Resource.Drawable.flag_da_selected);
				mEnglishButton.SetImageResource(Resource.Drawable.flag_gb);
				mDidSelectDanish = true;
			}
			else {
				mDanishButton.SetImageResource(Resource.Drawable.flag_da);
				mEnglishButton.SetImageResource(Resource.Drawable.flag_gb_selected);
				mDidSelectDanish = false;
			}

			// Save stays hidden until the other language is tapped.
			mSave.Visibility = ViewStates.Gone;
		}
	}
}
