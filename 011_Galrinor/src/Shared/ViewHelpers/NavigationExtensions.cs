/*
 * Wraps INavigation push and pop calls so that only one runs at a time. All five methods, across
 * every INavigation instance, share one static SemaphoreSlim. The push methods also record the
 * requested page in _lastPage after taking the lock and clear it in finally before releasing. Each
 * call passes false for animation to the underlying navigation. Errors are logged and rethrown to
 * the caller.
 */
using System;
using Microsoft.Maui.Controls;
using Plugin.XamarinUtil.Logging;

namespace Galrinor.Shared.ViewHelpers
{
    public static class NavigationExtensions
    {
        /// <summary>
        /// An initial and maximum count of 1 makes this a mutex. Because it is static, a push on
        /// one navigation stack waits for a pop on another.
        /// </summary>
        static System.Threading.SemaphoreSlim _syncLock = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Holds the page of the push in progress and is reset to null in each push's finally
        /// block.
        /// </summary>
        static Page _lastPage = null;

        /// <summary>
        /// PushModalを排他的に実行する
        /// </summary>
        /// <param name="source"></param>
        /// <param name="page"></param>
        /// <param name="animated"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static async System.Threading.Tasks.Task SafePushModalAsync(this INavigation source, Page page, bool animated = true)
        {
            EventLogger.LogDebug("iMESH", $"NavigationExtensions.SafePushModalAsync page={page.GetType()}");
            Console.WriteLine($"NavigationExtensions.SafePushModalAsync page={page.GetType()}");

            await _syncLock.WaitAsync();

            if (_lastPage != null && (_lastPage == page || _lastPage.GetType().Equals(page.GetType())))
            {
                return;
            }

            _lastPage = page;
            // A ContentPageBase whose Transition is Modal is wrapped in a new NavigationPage,
            // which gives the modal its own navigation stack. _lastPage still holds the unwrapped
            // page.
            if (page is ContentPageBase { Transition: ContentPageBase.TransitionType.Modal })
            {
                page = new NavigationPage(page);
            }

            try
            {
                await source.PushModalAsync(page, false/* android native intent起動時にpushModalAsyncが機能しない事があるので、animationはfalseで処理*/);
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "PushModalAsyncエラー。", ex);
                throw;
            }
            finally
            {
                // Cleared before the release so the next waiter starts without a recorded page.
                _lastPage = null;
                _syncLock.Release();
            }
        }

        /// <summary>
        /// PushAsyncを排他的に実行する
        /// </summary>
        /// <param name="source"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static async System.Threading.Tasks.Task SafePushAsync(this INavigation source, Page page)
        {
            await _syncLock.WaitAsync();

            if (_lastPage != null && (_lastPage == page || _lastPage.GetType().Equals(page.GetType())))
            {
                return;
            }

            _lastPage = page;

            try
            {
                // Unlike the modal push, the page goes onto the current stack without being
                // wrapped.
                await source.PushAsync(page, false);
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "PushAsyncエラー。", ex);
                throw;
            }
            finally
            {
                _lastPage = null;
                _syncLock.Release();
            }
        }

        /// <summary>
        /// PopModalAsyncを排他的に実行する
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static async System.Threading.Tasks.Task<Page> SafePopModalAsync(this INavigation source)
        {
            await _syncLock.WaitAsync();

            try
            {
                // The popped page is returned to the caller. The lock is released in finally
                // whether or not PopModalAsync throws.
                return await source.PopModalAsync(false);
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "PopModalAsyncエラー。", ex);
                throw;
            }
            finally
            {
                _syncLock.Release();
            }
        }

        public static async System.Threading.Tasks.Task<Page> SafePopModalAsync(this INavigation source, bool animated)
        {
            await _syncLock.WaitAsync();

            try
            {
                return await source.PopModalAsync(false);
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "PopModalAsyncエラー。", ex);
                throw;
            }
            finally
            {
                _syncLock.Release();
            }
        }

        /// <summary>
        /// PopAsyncを排他的に実行する
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static async System.Threading.Tasks.Task<Page> SafePopAsync(this INavigation source)
        {
            await _syncLock.WaitAsync();

            try
            {
                // Pops from the regular stack rather than the modal stack, again without
                // animation.
                return await source.PopAsync(false);
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "PopAsyncエラー。", ex);
                throw;
            }
            finally
            {
                _syncLock.Release();
            }
        }
    }
}
