/*
 * Declares an empty AppCompatActivity subclass that adds no members, so it behaves exactly like
 * its base.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Lib.ViewModels;
using Android.Content;
using Android.Graphics;

namespace MentalAid.Activities
{
    public class TestBaseActivity : Android.Support.V7.App.AppCompatActivity
    {
    }
}
