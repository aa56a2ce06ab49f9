/*
 * Declares how an exception becomes a bug report that can be shown and submitted.
 */
using AlbeLix.Models.BugReports;
using System;

namespace AlbeLix.Interfaces {
	public interface IBugReporter {
		BugReport CreateBugReport(Exception ex);

		void ShowBugReportGui(BugReport bugReport);

		bool SubmitReport(BugReport bugReport);

		bool SubmitReport(BugReport bugReport, out String Response);
	}
}
