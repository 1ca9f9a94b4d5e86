/*
 * Base view model for personal screens, with IsLoading and IsProcessing change notifications,
 * refresh and chat command slots, and an overridable empty Dispose.
 */
using System;
using System.Windows.Input;
using Galrinor;

namespace Galrinor.Shared
{
    public class PersonalViewModelBase : ViewModelBase, IDisposable
    {
        protected bool _isProcessing = false;
        protected bool _isLoading = false;

        /// <summary>
        /// ロード中
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                // The equality check suppresses PropertyChanged when the same value is assigned
                // again.
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged("IsLoading");
                }
            }
        }

        /// <summary>
        /// 更新ボタンイベントハンドラ
        /// </summary>
        public ICommand RefreshCommand { get; protected set; }

        /// <summary>
        /// Set only by derived classes through the protected setter.
        /// </summary>
        public ICommand ShowChatCommand { get; protected set; }

        /// <summary>
        /// 処理中
        /// </summary>
        public bool IsProcessing
        {
            get
            {
                return _isProcessing;
            }
            set
            {
                if (_isProcessing != value)
                {
                    _isProcessing = value;
                    OnPropertyChanged("IsProcessing");
                }
            }
        }

        /// <summary>
        /// Does nothing here; subclasses override it to clean up.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
