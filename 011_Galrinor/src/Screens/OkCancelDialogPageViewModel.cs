/*
 * Backs a modal dialog page whose back command means Cancel: it disposes the hosted content when
 * it is disposable, queues closing of the modal page, and reports a Cancel result carrying that
 * content to the caller's callback.
 */
using System;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Plugin.XamarinUtil.Extensions;
using Plugin.XamarinUtil.Logging;
using System.Threading.Tasks;
using Galrinor.Shared;
using Galrinor.Shared.ViewHelpers;

namespace Galrinor.Screens
{
	public class OkCancelDialogPageViewModel : ViewModelBase
	{
		public OkCancelDialogPageViewModel(string title, ContentViewBase content, Func<OkCancelDialogPageResult, Task> callback)
		{
			SetupCommands(content, callback);

			NavigationBarTitle = title;
		}

		public string NavigationBarTitle { get; protected set; }
		public ICommand BackCommand { get; protected set; }

		void SetupCommands(ContentViewBase content, Func<OkCancelDialogPageResult, Task> callback)
		{
			BackCommand = new Command<string>
				(
					(key) =>
					{
						if (content is IDisposable)
							((IDisposable)content).Dispose();

						// The pop is queued on the dispatcher and not awaited, so the callback
						// below may run before the page has closed; a failed pop is only logged.
						Application.Current.Dispatcher.Dispatch(async () =>
						{
							try
							{
								await Application.Current.MainPage.Navigation.SafePopModalAsync();
							}
							catch (Exception ex)
							{
								EventLogger.LogError("iMESH", "OkCancelDialogPage.BackCommand SafePopModalAsync Failed.", ex);
							}
						});

						// A null callback is allowed, and its returned task is not awaited.
						if (callback != null)
							callback(new OkCancelDialogPageResult(OkCancelDialogPagePressedButton.Cancel, content));
					}
				);
		}
	}
}
