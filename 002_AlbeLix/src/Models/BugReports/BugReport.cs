/*
 * Groups exception, sender, application and client OS details into one report and renders them as
 * text, with a report version fixed at 2.
 */
using System.Text;

namespace AlbeLix.Models.BugReports
{
    public class BugReport
    {
        public BugReport()
        { }

        public BugReport(ExceptionInfo ex, Sender sender, AppInfo appInfo, ClientOS clientOs)
        {
            ExceptionInfo = ex;
            Sender = sender;
            AppInfo = appInfo;
            ClientOs = clientOs;
        }


        public Sender Sender { get; set; }

        public AppInfo AppInfo { get; set; }

        public ExceptionInfo ExceptionInfo { get; set; }

        public ClientOS ClientOs { get; set; }

        public int ReportVersion { get { return 2; } }

        public override string ToString()
        {
            var sb = new StringBuilder();

            // The parts are written in this order, each followed by a line break; a part left
            // null, as after the parameterless constructor, makes this throw.
            sb.AppendLine(ExceptionInfo.ToString());
            sb.AppendLine(Sender.ToString());
            sb.AppendLine(AppInfo.ToString());
            sb.AppendLine(ClientOs.ToString());

            return sb.ToString();
        }
    }
}
