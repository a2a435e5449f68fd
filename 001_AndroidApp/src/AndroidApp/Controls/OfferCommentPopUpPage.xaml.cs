/*
 * Popup page that edits the comment held on the shared App.OfferConstructor, loading it into the
 * editor on open and writing it back on confirm.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AndroidApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfferCommentPopUpPage : PopupPage
    {
        public OfferCommentPopUpPage()
        {
            InitializeComponent();
            // Prefills the editor so reopening shows the stored comment.
            OfferCommentEditor.Text = App.OfferConstructor.OfferComment;
        }
        
        private async void CommentProvided_Clicked(object sender, EventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(OfferCommentEditor.Text))
            {
                var commentText = OfferCommentEditor.Text.Trim();
                if (!string.IsNullOrWhiteSpace(commentText)) App.OfferConstructor.OfferComment = commentText;
            }
            else
            {
                // Blank or whitespace-only input clears the stored comment; otherwise the trimmed
                // text is saved.
                App.OfferConstructor.OfferComment = string.Empty;
            }
            // Closes every open popup with animation, not only this page.
            await PopupNavigation.Instance.PopAllAsync(true);
        }
    }
}
