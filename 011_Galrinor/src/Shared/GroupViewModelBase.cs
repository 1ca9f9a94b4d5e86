/*
 * Base view model for group screens: IsLoading and IsProcessing flags that raise PropertyChanged,
 * command slots that subclasses fill in, and an empty virtual Dispose.
 */
using System;
using System.Windows.Input;
using Galrinor;

namespace Galrinor.Shared
{
    public class GroupViewModelBase : ViewModelBase, IDisposable
    {
        protected bool _isLoading = false;
        protected bool _isProcessing = false;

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
                // Comparing first means bindings get notified only on a real change, not on
                // repeated assignments of the same value.
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged("IsLoading");
                }
            }
        }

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
        /// 更新ボタンイベントハンドラ
        /// </summary>
        public ICommand RefreshCommand { get; protected set; }
        /// <summary>
        /// Protected setters let only derived view models assign the commands.
        /// </summary>
        public ICommand ShowChatCommand { get; protected set; }

        /// <summary>
        /// Empty so derived classes can override it to release their resources.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
