// Stands in for the Android dialogs Xamarin.Forms.Platform.Android opens for DisplayAlert, DisplayActionSheet, DisplayPromptAsync and a Picker: open until the user answers.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>An open alert, action sheet, prompt or picker list. Tapping one of its buttons answers it; Back dismisses it.</summary>
    public sealed class Dialog
    {
        readonly FormsAppCompatActivity mActivity;
        readonly Action<string> mAnswer;

        Dialog(FormsAppCompatActivity activity, string title, string message, IEnumerable<string> buttons, Action<string> answer)
        {
            mActivity = activity;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToList();
            mAnswer = answer;
        }

        internal Dialog(FormsAppCompatActivity activity, AlertArguments args)
            : this(activity, args.Title, args.Message, new[] { args.Cancel, args.Accept }, b => args.SetResult(b != null && b == args.Accept)) { }

        internal Dialog(FormsAppCompatActivity activity, ActionSheetArguments args)
            : this(activity, args.Title, null, new[] { args.Destruction }.Concat(args.Buttons).Append(args.Cancel), args.SetResult) { }

        internal Dialog(FormsAppCompatActivity activity, PromptArguments args)
            : this(activity, args.Title, args.Message, new[] { args.Cancel, args.Accept }, null)
        {
            Placeholder = args.Placeholder ?? "";
            Text = args.InitialValue ?? "";
            mAnswer = b => args.SetResult(b != null && b == args.Accept ? Text : null);
        }

        internal Dialog(FormsAppCompatActivity activity, Picker picker)
            : this(activity, picker.Title, null, picker.Items, b => { if (b != null) picker.SelectedIndex = picker.Items.IndexOf(b); }) { }

        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }
        /// <summary>A prompt's entry: its placeholder (null for other dialogs) and the text typed into it.</summary>
        public string Placeholder { get; }
        public string Text { get; set; }

        /// <summary>Closes the dialog with the button's answer; null dismisses it.</summary>
        internal void Answer(string button)
        {
            if (!mActivity.Dialogs.Remove(this)) return;
            mAnswer(button);
        }
    }
}
