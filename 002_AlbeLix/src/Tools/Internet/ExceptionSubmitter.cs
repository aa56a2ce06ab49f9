/*
 * Posts bug report text as a form field to a fixed reporting URL and turns the server's reply into
 * a success flag.
 */
using System;
using System.Net.Sockets;

namespace AlbeLix.Tools.Internet
{
    public class ExceptionSubmitter
    {
        public static bool SubmitBugReport(string bugReport)
        {
            try {

                var ps = new PostSubmitter {Url = "https://reports.example/updatedata/bugreporter/report.php"};
                ps.PostItems.Add("message", bugReport);
                ps.Type = PostSubmitter.PostTypeEnum.Post;
                string result = ps.Post();
                    
                // Succeeds only when the reply, ignoring case and surrounding whitespace, is
                // exactly "true"; any exception gives false.
                return result.ToLower().Trim().Equals("true");

            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
