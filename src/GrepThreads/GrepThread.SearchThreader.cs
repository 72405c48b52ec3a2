/*
 * Runs a grep search on a worker thread and reports back to the thread that created it. The
 * constructor captures the caller's SynchronizationContext. RunInThread starts Body on a new
 * thread, and Body calls the static Grep.Grep.Find, storing either the report and match count or
 * the exception. Body then posts the notification delegate through the captured context. The
 * caller should read Found, TotalCount and SearchException only after that notification arrives.
 */
using System;
using System.Threading;

namespace GrepThread
{
	/// <summary>
	/// Deriving from Grep.Grep lets the nested tGrepOptions enum be named here without
	/// qualification.
	/// </summary>
	public class SearchThreader : Grep.Grep
	{
		Thread FThread;
		String SearchText, PathText, FileMaskText;
		tGrepOptions Options;
		int FTotalCount;
		string FFound;
		Delegate FNotification;
		Exception FSearchException;
		SynchronizationContext FContext;

		public SearchThreader(Delegate aNotificationMethod, string aSearchText, string aPathText, string aFileMaskText, tGrepOptions options)
		{
			FNotification = aNotificationMethod;
			SearchText = aSearchText;
			PathText = aPathText;
			FileMaskText = aFileMaskText;
			Options = options;
			FFound = "";
			FTotalCount = 0;
			FSearchException = null;
			// With no current context, such as on a non-UI thread, the base SynchronizationContext
			// posts the callback to the thread pool instead of the creating thread.
			FContext = SynchronizationContext.Current ?? new SynchronizationContext();
		}

		public string Found
		{
			get
			{
				return FFound;
			}
		}

		public int TotalCount
		{
			get
			{
				return FTotalCount;
			}
		}

		public Exception SearchException
		{
			get
			{
				return FSearchException;
			}
		}

		public void RunInThread()
		{
			this.FThread = new Thread(new ThreadStart(this.Body));
			this.FThread.Start();
		}

		public void Abort() 
		{
			this.FThread.Abort();
			// wait for the thread to terminate
			this.FThread.Join();
		}

		private void Body()
		{
			try
			{
				FFound = Grep.Grep.Find(SearchText, PathText, FileMaskText, Options, out FTotalCount);
			}
			catch (Exception e)
			{
				FSearchException = e;
			}
			// The delegate is invoked as (sender, EventArgs.Empty), so it must accept an
			// EventHandler-style signature or DynamicInvoke will throw.
			if (this.FNotification != null)
				FContext.Post(delegate { FNotification.DynamicInvoke(this, EventArgs.Empty); }, null);
		}
	} // SearchThreader
}
