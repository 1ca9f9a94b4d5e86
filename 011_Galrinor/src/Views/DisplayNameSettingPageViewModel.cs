/*
 * Holds the newly entered display name and submits it through CommonUtil. When the change
 * succeeds, it broadcasts a DisplayNameChanged message.
 */
using System;
using System.Threading.Tasks;
using Galrinor.Shared;
using static Galrinor.Shared.Global;
using Galrinor.Shared.Resx;

namespace Galrinor.Views
{
	public class DisplayNameSettingPageViewModel : ViewModelBase
	{
        public DisplayNameSettingPageViewModel() 
		{
            this._displayName = UserAgent.GetMyName(true);
        }

		private string _displayName;

        /// <summary>
        /// Rebuilt from resources and CommonUtil on every read, with no change notification of its
        /// own.
        /// </summary>
        public string NowDisplayName 
		{ 
			get 
			{ 
				return AppResources.DisplayNameSettingPage_Label_NowDisplayName + AppResources.Colon + CommonUtil.GetDisplayName();
			} 
		}
		public string DisplayName { get; set; }

		/// <summary>
		/// Returns the result of CommonUtil.ChangeDisplayName. After a successful change, a failure
		/// to send the message is only logged, and the method still returns true.
		/// </summary>
		public async Task<bool> Regist()
		{
            var newName = this.DisplayName;
            if (await CommonUtil.ChangeDisplayName(newName,true))
            {
                this.DisplayName = newName;
                try
                {
                    Microsoft.Maui.Controls.MessagingCenter.Send("DisplayNameChanged", "DisplayNameChanged");
                }
                catch (Exception ex)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "MessagingCenter.Send(DisplayNameChanged) Failed.", ex, false);
                }
                return true;
            }
            return false;
        }
	}
}
