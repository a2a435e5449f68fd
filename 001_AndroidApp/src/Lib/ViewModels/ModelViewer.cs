/*
 * Holds the title text from namespace App.ModelViewer.
 */
using Lib.Localization;
using Lib.ViewModels;

namespace Lib.ViewModels
{
    public class ModelViewer: Base
    {
        public readonly string Title = TextManager.Current.Get("App.ModelViewer", "Title");
    }
}
