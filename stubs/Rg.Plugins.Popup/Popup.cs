// Stand-in for Rg.Plugins.Popup: PopupPage, the popup stack (PopupNavigation) and the MoveAnimation settings the XAML sets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Pages")]
[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Animations")]

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        public bool IsAnimationEnabled { get; set; } = true;
        public IPopupAnimation Animation { get; set; }

        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationBeginAsync() => Task.CompletedTask;
        /// <summary>True lets a tap on the background close the popup.</summary>
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        internal Task AppearingAnimationEnd() => OnAppearingAnimationEndAsync();
        internal Task DisappearingAnimationBegin() => OnDisappearingAnimationBeginAsync();

        /// <summary>The user taps outside the popup's content.</summary>
        public async void SendBackgroundClick()
        {
            if (OnBackgroundClicked() && PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation { }

    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }

    public class MoveAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; } = 300;
        public uint DurationOut { get; set; } = 300;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; } = true;
        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Bottom;
        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Bottom;
    }
}

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(Pages.PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public Pages.PopupPage Page { get; }
        public bool IsAnimated { get; }
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Pages;

    /// <summary>
    /// Popups shown over the application's main page, the newest last. A shown popup has the
    /// application as its parent, so the app's resources and alerts reach it.
    /// </summary>
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> _stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (_stack) return _stack.ToList(); }
        }

        /// <summary>
        /// Only Popped is raised here; the plugin also raises Pushing, Pushed and Popping.
        /// </summary>
        public event EventHandler<PopupNavigationEventArgs> Popped;

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            // animate is ignored and no animation plays; a page already on the stack is added
            // again here, where the plugin throws InvalidOperationException.
            lock (_stack) _stack.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            await page.AppearingAnimationEnd();
        }

        public Task PopAsync(bool animate = true)
        {
            var top = PopupStack.LastOrDefault() ?? throw new IndexOutOfRangeException("No Page in PopupStack");
            return RemovePageAsync(top, animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            foreach (var page in PopupStack.Reverse())
                await RemovePageAsync(page, animate);
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            // A page not on the stack is ignored here, while the plugin throws
            // InvalidOperationException for it.
            lock (_stack)
                if (!_stack.Contains(page)) return;
            await page.DisappearingAnimationBegin();
            lock (_stack)
                if (!_stack.Remove(page)) return;
            page.SendDisappearing();
            page.Parent = null;
            Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
        }
    }
}
