/*
 * Declares one void method that takes an author string and a description string.
 */
using System;

namespace com.belrovex.email
{
	public interface BugReportInterface
	{
		void  submitBugReport(String author, String description);
	}
}
