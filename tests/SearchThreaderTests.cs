using System;
using System.IO;
using System.Threading;
using Xunit;
using GrepThread;

public class SearchThreaderTests
{
	SearchThreader Threader;
	readonly ManualResetEvent Arrived = new ManualResetEvent(false);
	object Sender;

	void Start(string path)
	{
		Threader = new SearchThreader(new EventHandler((s, e) => { Sender = s; Arrived.Set(); }), "hello", path, "*.txt", Grep.Grep.tGrepOptions.goIgnoreCase);
		Threader.RunInThread();
	}

	[Fact]
	public void NotificationArrivesWithTheResult()
	{
		string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
		File.WriteAllText(Path.Combine(dir, "a.txt"), "Hello\nhello\n");
		Start(dir);
		Assert.True(Arrived.WaitOne(10000));
		Assert.Same(Threader, Sender);
		Assert.Equal(2, Threader.TotalCount);
		Assert.Contains("a.txt > 2 matches found:", Threader.Found);
		Assert.Null(Threader.SearchException);
		Directory.Delete(dir, true);
	}

	[Fact]
	public void MissingFolderArrivesAsSearchException()
	{
		Start("/no/such/folder");
		Assert.True(Arrived.WaitOne(10000));
		Assert.Equal("The directory does not exist!", Threader.SearchException.Message);
	}

	[Fact]
	public void AbortedSearchNeverNotifies()
	{
		string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
		System.Diagnostics.Process.Start("mkfifo", Path.Combine(dir, "block.txt")).WaitForExit();
		Start(dir);
		Thread.Sleep(300);
		Threader.Abort();
		Assert.False(Arrived.WaitOne(1000));
		Directory.Delete(dir, true);
	}
}
