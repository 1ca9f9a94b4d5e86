/*
 * Chat user with id, name, profile image and a fixed type N. The display name defaults to the raw
 * name and is replaced by the converter's result when one is supplied, computed once at
 * construction from the id, name and type; later changes to Name do not update it.
 */
using Plugin.Chat.Messages;
using Plugin.XamarinUtil.Logging;
using System;

namespace Plugin.Chat.Models
{
    /// <summary>
    /// ユーザーを表すクラスです。
    /// </summary>
    public class User : IUser
    {
        public User(string id, string name, IUserDiaplayNameConverter nameConverter, Uri profileImage)
        {
            this.Id = id;
            this.Name = name;
            this.ProfileImage = profileImage;
            this.DisplayName = name;
            Type = "N";
            if (nameConverter != null)
            {
                this.DisplayName = nameConverter.ConvertTo(id, name, Type);
            }
        }
        /// <summary>
        /// Leaves every member but Type unset, for callers to fill in through the internal setters.
        /// </summary>
        internal User() {
            Type = "N";
        }
        public string Type { get; internal set; }

        /// <summary>
        /// ユーザーを一意に特定するためのIDを取得します。
        /// </summary>
        public string Id
        {
            get; internal set;
        }

        /// <summary>
        /// ユーザー名を取得します。
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// ユーザー名を取得します。ユーザー名をアプリの表示名に変換したものです。
        /// </summary>
        public string DisplayName { get; internal set; }

        /// <summary>
        /// ユーザーのプロフィールイメージが格納されたURI。
        /// </summary>
        public Uri ProfileImage { get; internal set; }
    }
}
