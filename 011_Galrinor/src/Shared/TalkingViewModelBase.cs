/*
 * Abstract base for call-screen view models: it stores a factory for the user agent, the peer and
 * the talk status, and leaves state setup, event subscription and command creation to subclasses.
 * Dispose calls UnSubscribeUserAgentEvents, so subclasses must detach everything they attached
 * there. Property-change notifications for TalkState and the server-status handler are posted
 * through the application dispatcher, so they reach bindings on the UI thread even when raised
 * from another thread. Setting Peer raises no notification.
 */
using System;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;

namespace Galrinor.Shared
{
    /// <summary>
    /// 通話画面のViewModel基底クラス
    /// </summary>
    public abstract class TalkingViewModelBase : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Stored as a factory so the agent is fetched when needed, not fixed at construction.
        /// </summary>
        protected Func<IUserAgent> _userAgent;
        protected IUserAgent _subscribeUserAgent;
        protected Peer _peer = null;
        protected TalkStatus _talkState = TalkStatus.Waiting;

        public TalkingViewModelBase(Func<IUserAgent> ua)
        {
            _userAgent = ua;
        }

        protected abstract void InitializeState(IUserAgent ua);
        protected abstract void SubscribeUserAgentEvents();
        protected abstract void UnSubscribeUserAgentEvents();
        protected abstract void SetupCommands();

        /// <summary>
        /// サーバー状態変更時
        /// </summary>
        private void Ua_ServerStatusChanged(object sender, ServerStatusChangedEventArgs e)
        {
            // Marshals the notifications to the UI thread, since the event may arrive on a
            // background thread.
            Application.Current.Dispatcher.Dispatch(() =>
            {
                OnPropertyChanged("TalkStateImage");
                OnPropertyChanged("SpeakerStateName");
            });
        }

        public void Dispose()
        {
            UnSubscribeUserAgentEvents();
        }

        /// <summary>
        /// 通話相手
        /// </summary>
        protected virtual Peer Peer
        {
            get
            {
                return _peer;
            }
            set
            {
                // Compares references only and raises no property change.
                if (!ReferenceEquals(_peer, value))
                {
                    _peer = value;
                }
            }
        }

        /// <summary>
        /// 通話状態
        /// </summary>
        public virtual TalkStatus TalkState
        {
            get
            {
                return _talkState;
            }
            protected set
            {
                // Returns early so an unchanged status posts no notification.
                if (_talkState == value) return;
                _talkState = value;
                // Posted to the dispatcher so bindings update on the UI thread.
                Application.Current.Dispatcher.Dispatch(() =>
                {
                    OnPropertyChanged("TalkState");
                });
            }
        }

        public ICommand SwitchBreakinCommand { get; protected set; }
        public ICommand PressCommand { get; protected set; }
        public ICommand ReleaseCommand { get; protected set; }
        public ICommand EndcallCommand { get; protected set; }
    }
}
