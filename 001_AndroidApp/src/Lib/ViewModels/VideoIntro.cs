/*
 * View model for the video introduction screen. On construction it reads the title, the paragraph,
 * the LinkToModel text and three video URLs from the App.VideoIntro section: a general one and
 * full- and low-resolution Android ones.
 */
using Lib.Localization;




namespace Lib.ViewModels
{
    public class VideoIntro : Base
    {
        public readonly string Title = TextManager.Current.Get("App.VideoIntro", "Title");
        public readonly string VideoUrl = TextManager.Current.Get("App.VideoIntro", "VideoUrl");
        public readonly string AndroidVideoUrl = TextManager.Current.Get("App.VideoIntro", "AndroidVideoUrl");
        public readonly string AndroidVideoLowResUrl = TextManager.Current.Get("App.VideoIntro", "AndroidVideoLowResUrl");
        public readonly string Paragraph = TextManager.Current.Get("App.VideoIntro", "Paragraph");
        public readonly string LinkToModel = TextManager.Current.Get("App.VideoIntro", "LinkToModel");

        public VideoIntro() : base() { }
    }
}
