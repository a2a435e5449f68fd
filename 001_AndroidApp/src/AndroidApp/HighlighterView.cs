/*
 * A BoxView subclass that adds no behaviour; its empty constructor only runs BoxView's.
 */
namespace AndroidApp
{
    using Xamarin.Forms;

    public class HighlighterView : BoxView
    {
        public HighlighterView()
        {
        }
    }
}
