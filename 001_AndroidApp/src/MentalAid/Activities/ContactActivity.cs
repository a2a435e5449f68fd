/*
 * Shows the contact screen and turns three of its texts into actions. On creation the Contact
 * model's texts fill the ContactView layout, and the link, email and phone views are kept in
 * fields. While the activity is resumed, taps on them open a web address, a mail composer or the
 * dialler. The text shown in each tappable view and the address actually used (RealLink,
 * ActualEmail, RealPhone) are separate model values.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

using Lib.ViewModels;

namespace MentalAid.Activities
{
	[Activity]
	public class ContactActivity : BaseActivity
	{
		readonly Contact mModel;
		TextView mLink;
		TextView mEmail;
		TextView mPhone;

		public ContactActivity()
		{
			mModel = new Contact();
		}

		protected override int MenuSelectedIndex => 7;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Title = mModel.Title;
			SetContentView(Resource.Layout.ContactView);

			FindViewById<TextView>(Resource.Id.ContactTop).Text = mModel.Top;
			FindViewById<TextView>(Resource.Id.ContactParagraph).Text = mModel.Paragraph;
			FindViewById<TextView>(Resource.Id.ContactWeb).Text = mModel.ContactWeb;
			FindViewById<TextView>(Resource.Id.ContactMailOne).Text = mModel.ContactMailOne;
			FindViewById<TextView>(Resource.Id.ContactMailTwo).Text = mModel.ContactMailTwo;
			FindViewById<TextView>(Resource.Id.ContactPhone).Text = mModel.ContactPhone;

			mLink = FindViewById<TextView>(Resource.Id.ContactLink);
			mLink.Text = mModel.Link;
			mEmail = FindViewById<TextView>(Resource.Id.ContactEmail);
			mEmail.Text = mModel.Email;
			mPhone = FindViewById<TextView>(Resource.Id.ContactPhoneNumber);
			mPhone.Text = mModel.Phone;
		}

		/// <summary>
		/// Handlers are attached on every resume and removed on every pause, so each tap runs
		/// exactly one handler. Without the removal in OnPause, each resume would stack another
		/// handler and one tap would start several activities.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();
			mLink.Click += OpenLink;
			mEmail.Click += WriteMail;
			mPhone.Click += Call;
		}

		protected override void OnPause()
		{
			base.OnPause();
			mLink.Click -= OpenLink;
			mEmail.Click -= WriteMail;
			mPhone.Click -= Call;
		}

		void OpenLink(object sender, EventArgs e)
		{
			StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(mModel.RealLink)));
		}

		void WriteMail(object sender, EventArgs e)
		{
			// ActionSendto with a mailto: address asks for an app that composes mail to that
			// address.
			StartActivity(new Intent(Intent.ActionSendto, Android.Net.Uri.Parse("mailto:" + mModel.ActualEmail)));
		}

		void Call(object sender, EventArgs e)
		{
			// Dial opens the phone app with the number filled in; the user places the call.
			StartActivity(new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + mModel.RealPhone)));
		}
	}
}
