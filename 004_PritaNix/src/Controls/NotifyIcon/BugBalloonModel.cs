/*
 * A view model for a balloon that reports an exception: it holds the bug report, lets the user add
 * a comment in a dialog, copies the error text to the clipboard and submits the report.
 * CommentText starts as the localized Comment placeholder, and both ExceptionText and the submit
 * command treat that exact value as "no comment". Submitting closes the current balloon. On
 * success it shows a new thanks balloon whose button ends the process. On failure it reuses this
 * model with network-issue text and a try-again button, so the same command runs again.
 */
using System;
using System.Windows;
using System.Windows.Input;
using AlbeLix.Models.BugReports;
using AlbeLix.Tools.Language;
using PritaNix.Commands;
using PritaNix.NotifyIcon;

namespace PritaNix.Controls.NotifyIcon
{
	public class BugBalloonModel: BalloonModel
	{
		private BugReport _report;
		public ICommand _commentButtonCommand;
		public ICommand _exceptionButtonCommand;
		private string _exceptionText;
		private string _commentText;
		public BugReport Report
		{
			get
			{
				return _report;
			}
			set
			{
				_report = value;
				InvokePropertyChanged("Report");
			}
		}

		public ICommand CommentButtonCommand
		{
			get
			{
				// The command is created lazily on the first get. It opens CommentWindow modally,
				// with this model as its DataContext.
				if (_commentButtonCommand == null)
					_commentButtonCommand = new DelegateCommand(param =>
					{
						var commentWindow = new CommentWindow()
						{
							DataContext = this
						};
						commentWindow.ShowDialog();
					});

				return _commentButtonCommand;
			}

			set
			{
				if (value != _commentButtonCommand)
				{
					_commentButtonCommand = value;
					InvokePropertyChanged("CommentButtonCommand");
				}
			}
		}

		public ICommand ExceptionButtonCommand
		{
			get
			{
				if (_exceptionButtonCommand == null)
					_exceptionButtonCommand = new DelegateCommand(param =>
					{
						// ExceptionText is read at click time, so the copy includes whatever
						// comment is current then.
						Clipboard.SetText(ExceptionText, TextDataFormat.UnicodeText);
					});

				return _exceptionButtonCommand;
			}

			set
			{
				if (value != _exceptionButtonCommand)
				{
					_exceptionButtonCommand = value;
					InvokePropertyChanged("ExceptionButtonCommand");
				}
			}
		}

		public string ExceptionText
		{
			get
			{
				// Report.ExceptionInfo must be set before this getter is read.
				var ret = Report.ExceptionInfo.Message +
							   Environment.NewLine +
							   Report.ExceptionInfo.StackTrace;
				// The untouched placeholder is no comment.
				if(!string.IsNullOrWhiteSpace(CommentText) && CommentText != LanguageStrings.Instance.Comment)
				{
					// The comment is put first, followed by a blank line. For example, "crashed on
					// save" gives "crashed on save", an empty line, then the message and stack
					// trace.
					ret = CommentText + Environment.NewLine + Environment.NewLine + ret;
				}
				return ret;
			}
		}

		public string CommentText
		{
			get
			{
				return _commentText;
			}
			set
			{
				_commentText = value;
				InvokePropertyChanged("CommentText");
			}
		}
		public string ClickToClipboardText { get; set; }

		private bool _isShowExceptionButtonVisible = true;

		public bool IsShowExceptionButtonVisible
		{
			get { return _isShowExceptionButtonVisible; }
			set { _isShowExceptionButtonVisible = value; }
		}

		public BugBalloonModel(BugReport report)
			: base()
		{
			// Setting the field rather than the property starts the comment at the placeholder
			// without raising PropertyChanged.
			_commentText = LanguageStrings.Instance.Comment;
			Report = report;
			// The dictionary maps this model's property names to language entry keys.
			LanguageFactory.LocalizeVMFields(
				this, typeof(LanguageStrings), new System.Collections.Generic.Dictionary<string, string>()
				{
					{"Text", "AbCore.PritaNix.ErrorHappened"},
					{"ButtonText", "AbCore.PritaNix.SendBugReport"},
					{"ClickToClipboardText", "AbCore.PritaNix.ClickToClipboardText"},
				});
			IsCloseButtonVisible = true;
			// Two reports with the same exception message get the same ignore key.
			UniqueIgnoreKey = report.ExceptionInfo.Message;
			ButtonCommand = new DelegateCommand(param =>
			{
				NotificationScheduler.Instance.CloseBalloon();
				string serverError = null;
				// Unlike ExceptionText, this check does not skip empty or whitespace comments; it
				// skips only the placeholder.
				if (CommentText != LanguageStrings.Instance.Comment)
				{
					report.ExceptionInfo.UserComment = CommentText;
				}
				if(AlbeLix.Tools.Application.Static.BugReporter.SubmitReport(report, out serverError))
				{
					var popup = new BugPopup();
					// The thanks balloon gets a fresh model from the same report, with the
					// show-exception button hidden.
					var balloonModel = new BugBalloonModel(report);
					balloonModel.IsCloseButtonVisible = true;
					balloonModel.IsShowExceptionButtonVisible = false;
					LanguageFactory.LocalizeVMFields(balloonModel, typeof(LanguageStrings), new System.Collections.Generic.Dictionary<string, string>()
				{
					{"ButtonText", "AbCore.PritaNix.CommonWords.Close"},
					{"Text", "AbCore.PritaNix.ThanksForReportingBug"},
				});
					balloonModel.ImageSourcePath = "/Images/ant-128.png";
					balloonModel.ButtonCommand = new DelegateCommand(s =>
					{
						NotificationScheduler.Instance.CloseBalloon();
						// Pressing Close on the thanks balloon ends the whole application.
						System.Diagnostics.Process.GetCurrentProcess().Kill();
					});
					balloonModel.IsMainButtonVisible = true;
					popup.DataContext = balloonModel;
					NotificationScheduler.Instance.Balloon(popup, 15000);
				}
				else
				{
					var popup = new BugPopup();
					// This model is kept as the DataContext with its own ButtonCommand, so
					// pressing Try Again resubmits the same report.
					Text = LanguageStrings.Instance.NetworkIssueText;
					ButtonText = LanguageStrings.Instance.TryAgain;
					popup.MainButton.Visibility = Visibility.Visible;
					popup.DataContext = this;
					NotificationScheduler.Instance.Balloon(popup);
				}
				
			});
		}

	}
}
