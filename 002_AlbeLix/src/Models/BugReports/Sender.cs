namespace AlbeLix.Models.BugReports
{
    /// <summary>
    /// Who sent the report: the user's e-mail and id from the user-info file.
    /// </summary>
    public class Sender
    {
        public Sender()
        { }

        public Sender(string email, string abid)
        {
            Email = email;
            Abid = abid;
        }

        public string Email { get; set; }

        public string Abid { get; set; }

        public override string ToString()
        {
            return "Sender: " + Email + " (" + Abid + ")";
        }
    }
}
