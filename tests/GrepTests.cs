/*
 * Calls the static Grep.Grep.Find directly on a temporary tree made of a.txt with two hello lines
 * in different case, b.htm, and sub/c.txt in capitals. Find returns the report text and gives the
 * total match count through an out parameter, and Count keeps only the count. The tests cover the
 * report format, the option flags, a blank path, a missing folder and entries that cannot be read.
 */
using System;
using System.IO;
using Xunit;
using Opt = Grep.Grep.tGrepOptions;

public class GrepTests : IDisposable
{
	readonly string Root = Path.Combine(Path.GetTempPath(), "sagrep-" + Guid.NewGuid().ToString("N"));
	static readonly string NL = Environment.NewLine;

	public GrepTests()
	{
		Directory.CreateDirectory(Path.Combine(Root, "sub"));
		File.WriteAllText(Path.Combine(Root, "a.txt"), "Hello world\nnothing\nsay hello\n");
		File.WriteAllText(Path.Combine(Root, "b.htm"), "hello\n");
		File.WriteAllText(Path.Combine(Root, "sub", "c.txt"), "HELLO there\n");
	}

	public void Dispose() { Directory.Delete(Root, true); }

	int Count(string text, string mask, Opt options)
	{
		int count;
		Grep.Grep.Find(text, Root, mask, options, out count);
		return count;
	}

	[Fact]
	public void FindGivesTheResultTextAndTotalCount()
	{
		int count;
		string found = Grep.Grep.Find("hello", Root, "*.txt", Opt.goRecursive | Opt.goIgnoreCase, out count);
		Assert.Equal(3, count);
		// Each file block starts on a new line, the path is joined with "/", and line numbers are
		// padded to four digits; a.txt comes before sub/c.txt.
		Assert.Equal(NL + Root + "/a.txt > 2 matches found:" + NL + NL + "  line 0001 -> Hello world" + NL + "  line 0003 -> say hello" + NL
			+ NL + NL + Root + "/sub/c.txt > 1 match found:" + NL + NL + "  line 0001 -> HELLO there" + NL, found);
	}

	[Fact]
	public void OptionsSelectCaseRegexRecursionAndMask()
	{
		// Case-sensitive "hello" matches only "say hello", so the count is 1; ignoring case,
		// ^h.l+o matches "Hello world" and "HELLO there" but not "say hello", so the count is 2.
		Assert.Equal(1, Count("hello", "*.txt", Opt.goRecursive));
		Assert.Equal(2, Count("^h.l+o", "*.txt", Opt.goRecursive | Opt.goIgnoreCase | Opt.goRegularExpressions));
		Assert.Equal(0, Count("^h.l+o", "*.txt", Opt.goRecursive | Opt.goRegularExpressions));
		// Without recursion only a.txt is read, and the *.htm mask picks only b.htm.
		Assert.Equal(2, Count("hello", "*.txt", Opt.goIgnoreCase));
		Assert.Equal(1, Count("hello", "*.htm", Opt.goRecursive | Opt.goIgnoreCase));
	}

	[Fact]
	public void EmptyPathMeansCurrentFolder()
	{
		string old = Directory.GetCurrentDirectory();
		Directory.SetCurrentDirectory(Path.Combine(Root, "sub"));
		try
		{
			int count;
			// A path made of one space is searched as the current folder, here sub, so only c.txt
			// is found.
			Assert.Contains("c.txt > 1 match found:", Grep.Grep.Find("hello", " ", "*.txt", Opt.goIgnoreCase, out count));
		}
		finally { Directory.SetCurrentDirectory(old); }
	}

	[Fact]
	public void MissingFolderThrows()
	{
		int count;
		// Assert.Throws needs the exact type Exception, not a subclass.
		Exception e = Assert.Throws<Exception>(() => Grep.Grep.Find("hello", Path.Combine(Root, "none"), "*.txt", 0, out count));
		Assert.Equal("The directory does not exist!", e.Message);
	}

	/// <summary>
	/// On Linux, setfsuid sets the user ID that the calling thread uses for file access checks.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("libc")]
	static extern int setfsuid(int fsuid);

	[Fact]
	public void UnreadableFileIsReportedAndTheSearchGoesOn()
	{
		// A dangling symlink matches *.txt but cannot be opened, so it gets an exception line in
		// the report while a.txt still counts 2.
		System.Diagnostics.Process.Start("ln", "-s missing " + Path.Combine(Root, "broken.txt")).WaitForExit();
		int count;
		string found = Grep.Grep.Find("hello", Root, "*.txt", Opt.goIgnoreCase, out count);
		Assert.Contains(Root + "/broken.txt > exception: ", found);
		Assert.Equal(2, count);
		// a subfolder that the user may not read: this thread reads as nobody, so even root is kept out
		System.Diagnostics.Process.Start("chmod", "000 " + Directory.CreateDirectory(Path.Combine(Root, "locked")).FullName).WaitForExit();
		setfsuid(65534);
		try { found = Grep.Grep.Find("hello", Root, "*.txt", Opt.goRecursive | Opt.goIgnoreCase, out count); }
		finally { setfsuid(0); System.Diagnostics.Process.Start("chmod", "700 " + Path.Combine(Root, "locked")).WaitForExit(); }
		Assert.Contains(Root + "/locked > exception: ", found);
		// a.txt gives 2 and sub/c.txt gives 1; the locked folder adds only its exception line.
		Assert.Equal(3, count);
	}
}
