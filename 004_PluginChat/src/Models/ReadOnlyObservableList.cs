/*
 * Read-only view over an ObservableCollection that reflects later changes to that collection. The
 * base class exposes its change events only as protected members, so both are redeclared as public
 * events that forward every subscription to the base, letting callers subscribe through this type
 * or the interface.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Plugin.Chat.Models
{
    public class ReadOnlyObservableList<T> : ReadOnlyObservableCollection<T>, IReadOnlyObservableList<T>
    {

        /// <summary>
        /// <see cref="ReadOnlyObservableList{T}"/> インスタンスを初期化します。
        /// </summary>
        public ReadOnlyObservableList(ObservableCollection<T> list)
        : base(list) { }

        /// <summary>
        /// コレクションの変更イベントです。
        /// </summary>
        public new event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { base.CollectionChanged += value; }
            remove { base.CollectionChanged -= value; }
        }

        /// <summary>
        /// プロパティの変更イベントです。
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }
    }
}
