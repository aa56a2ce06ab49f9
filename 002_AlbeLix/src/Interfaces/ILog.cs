/*
 * Declares logging of strings, formatted strings and exceptions, with a queue of past entries.
 */
using System;
using System.Collections.Generic;

namespace AlbeLix.Interfaces {
	public interface ILog {
		/// <value>The log history.</value>
		Queue<string> LogHistory { get; set; }

		void Log(string str);

		void LogFormat(string format, params string[] parameters);

		void Log(Exception ex);
	}
}
