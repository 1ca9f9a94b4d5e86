using System;

namespace Plugin.Chat.Models
{
    /// <summary>
    /// 管理者ユーザーを表すクラスです。It posts to a user's own channel ("U@" + user ID); the name
    /// comes with each post, as the user list does not hold it.
    /// </summary>
    public class AdminUser : IUser
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string DisplayName
        {
            get
            {
                var converter = GlobalSettings.UserDiaplayNameConverter;
                return converter == null ? this.Name : converter.ConvertTo(this.Id, this.Name, this.Type);
            }
        }

        public Uri ProfileImage { get; set; }

        public string Type
        {
            get { return "A"; }
        }
    }
}
