/*
 * Looks up a value registered in the application's resources by key.
 */
using Microsoft.Maui.Controls;

namespace Galrinor.Shared
{
    public class StyleUtil
    {
        #region パブリック メソッド

        /// <summary>
        /// Appのリソースに登録されているスタイルを取得する
        /// </summary>
        /// <param name="key">取得するスタイル</param>
        /// <returns>スタイルが存在していたらスタイルを返す。存在しない場合はnull</returns>
        public static object GetValue(string key)
        {
            object result;
            // Requires Application.Current to be set; a missing key returns null instead of
            // throwing.
            if (Application.Current.Resources.TryGetValue(key, out result))
            {
                return result;
            }
            return null;
        }

        #endregion
    }
}
