/*
 * Drives the main search window through its private controls, which it reaches by reflection, and
 * checks the defaults, the results, the status text, the option check boxes, abort and the browse
 * dialog. Each test gets a freshly shown form and a temporary folder holding a.txt, whose two
 * lines differ only in case. Dispose closes the form, restores the earlier synchronization context
 * and deletes the folder. The search runs on a worker thread, so tests pump messages with WaitFor
 * until the Search button is enabled again. Modal windows are answered by a timer that Answer sets
 * up before the action that opens them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using SAGrepApp;

public class FormMainTests : IDisposable
{
	/// <summary>
	/// Saved so that Dispose can put back the runner's context, which the constructor replaces.
	/// </summary>
	readonly SynchronizationContext OldContext = SynchronizationContext.Current;
	readonly FormMain Form;
	readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

	public FormMainTests()
	{
		// Installed before the form is built, so that posts to the current context land in this
		// thread's message queue, which WaitFor pumps with Application.DoEvents.
		SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
		Form = new FormMain();
		Form.Show();
		// "hello" and "Hello" give two matches when case is ignored and one when it is not.
		File.WriteAllText(Path.Combine(Dir, "a.txt"), "hello\nHello\n");
	}

	public void Dispose()
	{
		Form.Close();
		Form.Dispose();
		SynchronizationContext.SetSynchronizationContext(OldContext);
		Directory.Delete(Dir, true);
	}

	/// <summary>
	/// A wrong field name makes GetField return null, and the call then throws
	/// NullReferenceException.
	/// </summary>
	T Get<T>(string name) { return (T)typeof(FormMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form); }

	void Search(string dir, string text)
	{
		// Replaces the default "*.htm" mask so that a.txt is searched.
		Get<TextBox>("edMask").Text = "*.txt";
		Get<TextBox>("edDir").Text = dir;
		Get<TextBox>("edPattern").Text = text;
		Get<Button>("btnSearch").PerformClick();
	}

	void WaitFor(Func<bool> done, int tries = 200)
	{
		// Polls up to tries × 50 ms, which is 10 s by default, and returns silently on timeout so
		// that the next assert reports the failure; with a condition that is always false it just
		// pumps for tries rounds.
		for (int i = 0; i < tries && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
	}

	// answers the next modal window from a timer
	void Answer(Action<Form> answer)
	{
		var timer = new System.Windows.Forms.Timer { Interval = 200 };
		// The first open form other than the main window is taken to be the modal one, and the
		// timer is disposed before answering so that it fires only once.
		timer.Tick += (s, e) => { foreach (Form f in Application.OpenForms) if (f != Form) { timer.Dispose(); answer(f); return; } };
		timer.Start();
	}

	[Fact]
	public void StartsOnOptionsWithDefaults()
	{
		Assert.Equal("SA Grep", Form.Text);
		Assert.Same(Get<TabPage>("tabOptions"), Get<TabControl>("tcEdits").SelectedTab);
		Assert.Equal("*.htm", Get<TextBox>("edMask").Text);
		Assert.Equal(".", Get<TextBox>("edDir").Text);
		Assert.True(Get<CheckBox>("cbRecurse").Checked);
		// Search stays disabled while the pattern box is empty and becomes enabled once it has
		// text.
		Assert.False(Get<Button>("btnSearch").Enabled);
		Assert.False(Get<Button>("btnAbort").Enabled);
		Get<TextBox>("edPattern").Text = "x";
		Assert.True(Get<Button>("btnSearch").Enabled);
	}

	[Fact]
	public void SearchShowsResultAndStatus()
	{
		Search(Dir, "hello");
		WaitFor(() => Get<Button>("btnSearch").Enabled);
		Assert.Same(Get<TabPage>("tabResult"), Get<TabControl>("tcEdits").SelectedTab);
		// The status text carries a leading space and quotes the searched folder.
		Assert.Contains("a.txt > 2 matches found:", Get<TextBox>("tbResult").Text);
		Assert.Equal(" 2 matches found in \"" + Dir + "\"", Get<StatusBar>("status").Text);
	}

	[Fact]
	public void CheckBoxesSetTheSearchOptions()
	{
		// With case sensitivity and the regex ^h.l+o$, "hello" in a.txt and in sub/b.txt match but
		// "Hello" does not, so recursion gives 2 and no recursion gives 1.
		File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Dir, "sub")).FullName, "b.txt"), "hello\n");
		Get<CheckBox>("cbCaseSensitive").Checked = true;
		Get<CheckBox>("cbRegularExpressions").Checked = true;
		Search(Dir, "^h.l+o$");
		WaitFor(() => Get<Button>("btnSearch").Enabled);
		Assert.Equal(" 2 matches found in \"" + Dir + "\"", Get<StatusBar>("status").Text);
		Get<CheckBox>("cbRecurse").Checked = false;
		Search(Dir, "^h.l+o$");
		WaitFor(() => Get<Button>("btnSearch").Enabled);
		Assert.Equal(" 1 match found in \"" + Dir + "\"", Get<StatusBar>("status").Text);
	}

	[Fact]
	public void NothingFoundAndMissingFolder()
	{
		Search(Dir, "absent");
		WaitFor(() => Get<Button>("btnSearch").Enabled);
		Assert.Equal("Not found", Get<StatusBar>("status").Text);
		string message = null;
		// Set up before the search so that the message box about the missing folder is closed; its
		// caption must be the window title.
		Answer(box => { message = box.Text; box.Close(); });
		Search(Path.Combine(Dir, "none"), "hello");
		WaitFor(() => Get<Button>("btnSearch").Enabled);
		Assert.Equal("SA Grep", message);
		Assert.Equal(" Directory not found", Get<StatusBar>("status").Text);
		Assert.Same(Get<TabPage>("tabOptions"), Get<TabControl>("tcEdits").SelectedTab);
	}

	[Fact]
	public void StopSearchAborts()
	{
		// A named pipe with no writer blocks the reader that opens it, so the search stays running
		// until it is aborted.
		System.Diagnostics.Process.Start("mkfifo", Path.Combine(Dir, "block.txt")).WaitForExit();
		Search(Dir, "hello");
		Thread.Sleep(300);
		Get<TextBox>("edPattern").Text = "hell"; // no second search while one runs
		Assert.False(Get<Button>("btnSearch").Enabled);
		Get<Button>("btnAbort").PerformClick();
		// Only pumps messages, about ten rounds of 50 ms, so that the abort can reach the form.
		WaitFor(() => false, 10);
		Assert.Equal(" Search aborted", Get<StatusBar>("status").Text);
		Assert.True(Get<Button>("btnSearch").Enabled);
		// An aborted search leaves the result box empty.
		Assert.Equal("", Get<TextBox>("tbResult").Text);
		Search(Dir, "hello");
		Thread.Sleep(300);
		GrepThread.SearchThreader threader = Get<GrepThread.SearchThreader>("SearchThreader");
		Form.Close(); // closing the window aborts the search too
		// FThread is the threader's private worker thread, and it must have ended by the time
		// Close returns.
		Assert.False(((Thread)typeof(GrepThread.SearchThreader).GetField("FThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(threader)).IsAlive);
	}

	[Fact]
	public void BrowsePutsTheChosenFilesFolderInLookIn()
	{
		Answer(dialog =>
		{
			// The drop-down combo box is taken to be the dialog's file name box; choosing a file
			// must put that file's folder into edDir.
			dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = Path.Combine(Dir, "a.txt"); // "File name:"
			dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
		});
		// The dialog is modal, so its answer was set up before this click.
		Get<Button>("btnBrowse").PerformClick();
		Assert.Equal(Dir, Get<TextBox>("edDir").Text);
	}
}
