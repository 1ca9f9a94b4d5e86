/*
 * Lets the user configure, start and stop an aging test run on the shared AgingTestRunner
 * singleton. The constructor copies the runner's current call span, speak time and peer into the
 * page fields. StartCommand stops the runner, pushes the edited values back and sends a start
 * message, while StopCommand only sends a stop message. After either command, IsRunning and
 * IsEnabledSettings are re-raised so the view re-reads the runner state.
 */
using System;
using System.Windows.Input;
using Galrinor.Shared;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using Plugin.Galrinor.UserAgents;
using Plugin.XamarinUtil.Logging;
using Microsoft.Maui.Controls;


namespace Galrinor.Screens
{
    public class AgingSettingPageViewModel : ViewModelBase
    {
        public AgingSettingPageViewModel()
        {
            // Must run before PeerNo is assigned, because the PeerNo setter calls ChangeCanExecute
            // on StartCommand.
            this.SetupCommands();

            var runner = AgingTestRunner.GetInstance();
            // Convert.ToInt32 rounds half to even, so 2.5 seconds shows as 2.
            this.CallSpan = Convert.ToInt32(runner.CallTimeSpan.TotalSeconds);
            this.Times = Convert.ToInt32(runner.SpeakTime.TotalSeconds);
            if (runner.Peer != null) {
                this.PeerNo = runner.Peer.No;
                // Any mode other than Private counts as group; starting again then saves it as
                // Chat.
                this.IsGroup = runner.Peer.Mode != TsuuwaModes.Private;
            }
        }

        public string NavigationBarTitle
        {
            get
            {
                return string.Empty;
            }
        }

        public ICommand StartCommand { get; protected set; }
        public ICommand StopCommand { get; protected set; }
        public bool IsGroup { get; set; } = false;
        public int CallSpan { get; set; }
        private string _peerNo;
        public string PeerNo
        {
            get { return _peerNo; }
            set
            {
                _peerNo = value;
                ((Command)(this.StartCommand)).ChangeCanExecute();
            }
        }
        public int Times { get; set; }
        public bool IsRunning
        {
            get
            {
                // Read live from the singleton on each access, not cached on this page.
                return AgingTestRunner.GetInstance().IsRunning;
            }
        }
        public bool IsEnabledSettings
        {
            get
            {
                return !this.IsRunning;
            }
        }

        private void SetupCommands()
        {
            this.StartCommand = new Command<string>(
                key =>
                {
                    var runner = AgingTestRunner.GetInstance();
                    runner.Stop();

                    runner.UserAgent = Galrinor.Shared.Global.UserAgent;
                    runner.CallTimeSpan = TimeSpan.FromSeconds(this.CallSpan);
                    runner.SpeakTime = TimeSpan.FromSeconds(this.Times);
                    var mode = TsuuwaModes.Private;
                    if (this.IsGroup) {
                        mode = TsuuwaModes.Chat;
                    }
                    runner.Peer = new Peer(this.PeerNo) { Mode = mode };
                    // A failed send is logged and swallowed, so the property notifications below
                    // still run.
                    try {
                        MessagingCenter.Send(new GalrinorServiceStartMessage(), "AgingTestServiceStart");
                    }
                    catch(Exception ex) {
                        EventLogger.LogError("iMESH", "MessagingCenter.Send(AgingTestServiceStart) Failed.", ex, false);
                    }

                    this.OnPropertyChanged("IsRunning");
                    this.OnPropertyChanged("IsEnabledSettings");
                },
                key =>
                {
                    // Start is enabled only while PeerNo is non-empty.
                    return !string.IsNullOrEmpty(this.PeerNo);
                }
            );
            this.StopCommand = new Command<string>(
                key =>
                {
                    try {
                        // Unlike start, the runner is not touched here; stopping depends on the
                        // handler of this message.
                        MessagingCenter.Send(new GalrinorServiceStopMessage(), "AgingTestServiceStop");
                    }
                    catch(Exception ex) {
                        EventLogger.LogError("iMESH", "MessagingCenter.Send(AgingTestServiceStop) Failed.", ex, false);
                    }

                    this.OnPropertyChanged("IsRunning");
                    this.OnPropertyChanged("IsEnabledSettings");
                }
            );
        }
    }
}
