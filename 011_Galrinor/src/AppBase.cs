/*
 * Holds navigation helpers. One finds the StartupPage at the root of the main navigation page; the
 * other removes every modal page and disposes the view models.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared.ViewHelpers;

namespace Galrinor;

public class AppBase
{
    #region Shared Methods
    public Screens.StartupPage GetStartupPage()
    {
        // Returns null unless the main page is a CustomNavigationPage whose root is a StartupPage.
        if (Application.Current.MainPage is CustomNavigationPage)
        {
            if (((CustomNavigationPage)Application.Current.MainPage).RootPage is Screens.StartupPage)
            {
                return (Screens.StartupPage)((CustomNavigationPage)Application.Current.MainPage).RootPage;
            }
        }
        return null;
    }

    protected async Task PopToRootAsync()
    {
        var navigation = Application.Current.MainPage.Navigation;
        if (navigation != null)
        {
            // Pops one modal at a time without animation until the stack is empty; dispose errors
            // are ignored.
            while (navigation.ModalStack.Count() > 0)
            {
                try
                {
                    var page = await navigation.SafePopModalAsync(false);
                    try
                    {
                        if (page.BindingContext is IDisposable disposable)
                        {
                            disposable.Dispose();
                        }
                    }
                    catch
                    {
                    }
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", $"{nameof(AppBase)}.PopToRoot", ex, false);
                    // A failed pop is logged and rethrown, which ends the loop with modals still
                    // on the stack.
                    throw;
                }
            }
        }
    }
    #endregion
}
