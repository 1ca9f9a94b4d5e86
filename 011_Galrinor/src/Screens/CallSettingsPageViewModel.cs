/*
 * Backs a call settings screen where two toggles mirror values persisted in Settings, and a menu
 * command keyed by "1", "2" or "3" opens a modal page or flips a toggle. Each setter writes
 * through to Settings at once and then raises change notification.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Views;
using Application = Microsoft.Maui.Controls.Application;

namespace Galrinor.Screens
{
	public class CallSettingsPageViewModel : ViewModelBase
	{
		bool _returnOnTime;
		bool _longPressToTalk;

		/// <summary>
		/// The fields are seeded through the property setters, so building the view model writes
		/// the current stored values back and raises notifications.
		/// </summary>
		public CallSettingsPageViewModel()
		{
			ReturnOnTime = Settings.ReturnOnTime;

			LongPressToTalk = Settings.LongPressToTalk;

			MenuCommand = new Command(MenuAction);
		}

		public string NavigationBarTitle => AppResources.EndCallSettingPage_Title;

		public bool ReturnOnTime
		{
			get => _returnOnTime;
			set
			{
				_returnOnTime = value;
				Settings.ReturnOnTime = value;
				OnPropertyChanged();
			}
		}

		public bool LongPressToTalk
		{
			get => _longPressToTalk;
			set
			{
				_longPressToTalk = value;
				Settings.LongPressToTalk = value;

				OnPropertyChanged();
			}
		}

		public ICommand MenuCommand { set; get; }

		/// <summary>
		/// The key is compared by its string form, and any other value does nothing.
		/// </summary>
		public void MenuAction(object key)
		{
			switch (key.ToString())
			{
				case "1":
					SelectEndCallSetting();
					break;
			
				case "2":
					ReturnOnTime = !ReturnOnTime;
					break;

				case "3":
					LongPressToTalk = !LongPressToTalk;
					break;
			}
		}

		void SelectEndCallSetting()
		{
			// The modal push is queued on the dispatcher, and failures are only logged, so the
			// caller never sees them.
			Application.Current.Dispatcher.Dispatch(async () =>
			{
				try
				{
					var view = new EndCallModeSettingContentView();
					var selectCallModePage = new EndCallModeSettingPage(AppResources.CallSettings_CallModeSelect, view, null);

					await Application.Current.MainPage.Navigation.SafePushModalAsync(selectCallModePage, false);
				}
				catch (Exception e)
				{
					EventLogger.LogError("iMESH", "CallSettingsPageViewModel.SelectEndCallSetting() SafePushModalAsync Failed.", e, false);
				}
			}
			);
		}
	}
}
