// Stand-in for Rg.Plugins.Popup's navigation: a real stack of popup pages above the app, which the phone stand-in shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImplementation();
    }

    sealed class PopupNavigationImplementation : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => stack.ToList();

        /// <summary>
        /// animate is ignored and the returned task is already complete, while the plugin plays the
        /// page's animation and completes when it ends.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (stack.Contains(page))
            {
                throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
            }
            stack.Add(page);
            page.Parent = Application.Current?.MainPage;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0)
            {
                throw new IndexOutOfRangeException("No Page in PopupStack");
            }
            return RemovePageAsync(stack[stack.Count - 1], animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            if (stack.Count == 0)
            {
                throw new IndexOutOfRangeException("No Page in PopupStack");
            }
            while (stack.Count > 0)
            {
                await RemovePageAsync(stack[stack.Count - 1], animate);
            }
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            if (!stack.Remove(page))
            {
                throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            }
            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
