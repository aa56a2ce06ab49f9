using System;
using System.IO;
using AlbeLix.Models.Users;
using AlbeLix.Tools.Application;
using Newtonsoft.Json;

namespace AlbeLix.Tools
{
    public static class UserInfoHelper
    {
        /// <summary>
        /// Reads the user-info file that the company's programs share in the roaming Obrotia
        /// folder; when there is none, it is written with a new user id first.
        /// </summary>
        public static UserInfo SetAndReturnUserInfoFromObrotiaFolderFile()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ApplicationTools.CompanyFolder);
            var path = Path.Combine(folder, "userinfo.json");
            if (File.Exists(path))
            {
                var info = JsonConvert.DeserializeObject<UserInfo>(File.ReadAllText(path));
                if (info != null && !string.IsNullOrEmpty(info.abid)) return info;
            }
            var newInfo = new UserInfo { abid = Guid.NewGuid().ToString(), email = string.Empty };
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, JsonConvert.SerializeObject(newInfo));
            return newInfo;
        }
    }
}
