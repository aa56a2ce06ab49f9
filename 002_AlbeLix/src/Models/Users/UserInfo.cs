namespace AlbeLix.Models.Users
{
    /// <summary>
    /// The user as all the company's programs know them: an id made on the first start, and the
    /// e-mail address when the user gave one.
    /// </summary>
    public class UserInfo
    {
        public string abid;
        public string email;
    }
}
