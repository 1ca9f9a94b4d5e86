namespace Galrinor.Shared;

/// <summary>
/// 「X Frame Coordinator」（ページ毎に入力フォーカス管理するためのオブジェクト）に実装されているインターフェース
/// </summary>
public interface IFocusController
{
    /// <summary>
    /// 入力フォーカスの移動順に並び替えた「入力フォーカス可能なウィジェット」一覧
    /// </summary>
    /// <returns>ウィジェット一覧</returns>
    View[] GetFocasables();
}
