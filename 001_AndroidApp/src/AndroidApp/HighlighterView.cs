namespace AndroidApp
{
    using Xamarin.Forms;
    using MagicGradients;

    /// <summary>
    /// Adds nothing beyond BoxView, so it renders as a plain box.
    /// </summary>
    public class HighlighterView : BoxView
    {
        public HighlighterView()
        {
        }
    }
}
