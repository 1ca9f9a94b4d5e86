/*
 * A page implements this to exchange a string-keyed map of object values.
 */
using Galrinor.Shared;

namespace Galrinor.Screens;

/// <summary>
/// 「OKCancelDialogPage」ページに値を受け渡すためのプロパティを定義する。
/// </summary>
public interface IOkCancelDialogResource
{
    /// <summary>
    /// The map is settable as a whole, and entries must be cast when read.
    /// </summary>
    Dictionary<string, object> OkCancelDialogResource { get; set; }

    void OkCancelDialog_InitialChange();
}
