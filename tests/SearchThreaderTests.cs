/*
 * Runs SearchThreader on its own and waits on an event that the completion handler sets, after the
 * handler records the sender. The tests check the result fields after a search succeeds, that a
 * missing folder comes back in SearchException, and that Abort stops the notification from
 * arriving.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;
using GrepThread;

public class SearchThreaderTests : IDisposable
{
	readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
	SearchThreader Threader;
	readonly ManualResetEvent Arrived = new ManualResetEvent(false);
	object Sender;

	void Start(string path)
	{
		// A case-ignoring search for "hello" over *.txt; the handler stores the sender before
		// setting Arrived, so the sender can be read once the wait returns.
		Threader = new SearchThreader(new EventHandler((s, e) => { Sender = s; Arrived.Set(); }), "hello", path, "*.txt", Grep.Grep.tGrepOptions.goIgnoreCase);
		Threader.RunInThread();
	}

	public void Dispose() { Directory.Delete(Dir, true); }

	[Fact]
	public void NotificationArrivesWithTheResult()
	{
		File.WriteAllText(Path.Combine(Dir, "a.txt"), "Hello\nhello\n");
		Start(Dir);
		// Waits at most 10 s, so a lost notification fails the test instead of hanging it.
		Assert.True(Arrived.WaitOne(10000));
		Assert.Same(Threader, Sender);
		Assert.Equal(2, Threader.TotalCount);
		Assert.Contains("a.txt > 2 matches found:", Threader.Found);
		Assert.Null(Threader.SearchException);
	}

	[Fact]
	public void MissingFolderArrivesAsSearchException()
	{
		Start(Path.Combine(Dir, "none"));
		Assert.True(Arrived.WaitOne(10000));
		Assert.Equal("The directory does not exist!", Threader.SearchException.Message);
	}

	[Fact]
	public void AbortedSearchNeverNotifies()
	{
		// The unwritten pipe keeps the worker blocked, so Abort catches it mid-search.
		System.Diagnostics.Process.Start("mkfifo", Path.Combine(Dir, "block.txt")).WaitForExit();
		Start(Dir);
		Thread.Sleep(300);
		Threader.Abort();
		// No signal within one second counts as no notification after the abort.
		Assert.False(Arrived.WaitOne(1000));
	}
}
