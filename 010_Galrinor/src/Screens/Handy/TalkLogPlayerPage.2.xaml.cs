namespace Galrinor.Screens.Handy
{
using Microsoft.Maui.Controls;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;
using Plugin.Galrinor;
using Plugin.XamarinUtil;

/// <summary>
/// ハンディ用通話履歴画面クラスです。
/// </summary>
public partial class TalkLogPlayerPage : ContentPageBase, IFocusController
{
}
}
