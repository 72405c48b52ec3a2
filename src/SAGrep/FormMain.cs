/*
 * Provides the window that collects a file mask, search text, folder and option boxes, then runs
 * one background search at a time through SearchThreader. OnSearchNowClick builds the option
 * flags, disables Search and starts the thread. The search posts back to OnNotification on the UI
 * thread, which hands the result to AfterSearch and clears the SearchThreader field. Stop Search
 * and closing the form both abort and join the worker thread. The SearchThreader field is non-null
 * only while a search is running, and OnPatternChanged reads it to decide whether Search may be
 * enabled.
 */
using System;

namespace SAGrepApp
{
    public class FormMain : System.Windows.Forms.Form
    {
        private GrepThread.SearchThreader SearchThreader;
        private System.Windows.Forms.Button btnAbort;
        private System.Windows.Forms.OpenFileDialog dlgDir;
        private System.Windows.Forms.StatusBar status;
        private System.Windows.Forms.Panel pRight;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.TabControl tcEdits;
        private System.Windows.Forms.TabPage tabOptions;
        private System.Windows.Forms.CheckBox cbRegularExpressions;
        private System.Windows.Forms.CheckBox cbCaseSensitive;
        private System.Windows.Forms.CheckBox cbRecurse;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.TextBox edDir;
        private System.Windows.Forms.Label lbDir;
        private System.Windows.Forms.TextBox edPattern;
        private System.Windows.Forms.Label lbPattern;
        private System.Windows.Forms.TextBox edMask;
        private System.Windows.Forms.Label lbMask;
        private System.Windows.Forms.TabPage tabResult;
        private System.Windows.Forms.TextBox tbResult;

        /// <summary>
        /// The pattern box starts empty, so Search stays disabled until OnPatternChanged sees some
        /// text.
        /// </summary>
        private void OnFormLoad()
        {
            // disable search buttons
            btnSearch.Enabled = false;
            btnAbort.Enabled = false;
            // set up the form caption using the product name
            this.Text = System.Windows.Forms.Application.ProductName;
        }

        private void OnNotification(System.Object obj, System.EventArgs ea)
        {
            // If a search is aborted after it has already posted its notification, the field is
            // already null and the late callback does nothing.
            if (SearchThreader != null)
            {
                AfterSearch(SearchThreader.SearchException, SearchThreader.Found, SearchThreader.TotalCount);
                // Clearing the field marks the form idle, which lets OnPatternChanged enable
                // Search again.
                SearchThreader = null;
            }
        }

        private void OnFormClose()
        {
            if (SearchThreader != null)
                SearchThreader.Abort();
        }

        private void BeforeSearch()
        {
            status.Text = " Searching...";
            btnAbort.Enabled = true;
            btnSearch.Enabled = false;
        }

        private void InterruptedSearch()
        {
            status.Text = " Search aborted";
            btnAbort.Enabled = false;
            btnSearch.Enabled = true;
        }

        /// <summary>
        /// Receives either the search exception or the report and total match count. It fills the
        /// Result tab or shows the error, and in every case it restores the Search and Stop
        /// buttons.
        /// </summary>
        private void AfterSearch(System.Exception e, string sResult, int totalCount)
        {
            if (e == null)
            {
                // A search with no exception but zero matches only updates the status bar, so the
                // earlier report stays in tbResult.
                if (totalCount > 0)
                {
                    tbResult.Text = sResult;
                    // truco para borrar la primera selección de texto
                    tbResult.Select(0, 0);
                    tcEdits.SelectedTab = tabResult;
                    string sMatch;
                    // The count picks the wording, so 1 gives " 1 match found in "<dir>"" and 3
                    // gives " 3 matches found in "<dir>"".
                    if (totalCount == 1)
                        sMatch = " {0} match found in \"{1}\"";
                    else
                        sMatch = " {0} matches found in \"{1}\"";
                    status.Text = String.Format(sMatch, totalCount, edDir.Text);
                }
                else
                    status.Text = "Not found";
            }
            else
            {
                // Any exception from the search leads to this branch, which sends the user back to
                // the directory box on the Options tab.
                System.Windows.Forms.MessageBox.Show(e.Message, System.Windows.Forms.Application.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                tcEdits.SelectedTab = tabOptions;
                edDir.Focus();
                status.Text = " Directory not found";
            }
            btnAbort.Enabled = false;
            btnSearch.Enabled = true;
        }

        private void OnAbortSearch()
        {
            if (SearchThreader != null)
            {
                // Abort blocks until the worker thread has ended, so no notification can be posted
                // after the field is cleared.
                SearchThreader.Abort();
                SearchThreader = null;
                InterruptedSearch();
            }
        }

        private void OnSearchNowClick()
        {
            // The literal 0 converts implicitly to the enum and means no options set.
            Grep.Grep.tGrepOptions options = 0;
            BeforeSearch();
            if (cbRecurse.Checked == true)
                options |= Grep.Grep.tGrepOptions.goRecursive; // recurrent
            // An unchecked "Match case" box adds goIgnoreCase. For example, the default state
            // (recurse checked, both others unchecked) gives 2 | 4 = 6.
            if (cbCaseSensitive.Checked == false)
                options |= Grep.Grep.tGrepOptions.goIgnoreCase; // not case sensitive
            if (cbRegularExpressions.Checked == true)
                options |= Grep.Grep.tGrepOptions.goRegularExpressions; // regular expressions

            // The thread is created here, on the UI thread, so SearchThreader captures the form's
            // context and OnNotification later runs where controls may be touched.
            SearchThreader = new GrepThread.SearchThreader(
                new System.EventHandler(OnNotification),
                edPattern.Text, edDir.Text, edMask.Text, options);

            SearchThreader.RunInThread();
        }

        private void OnBrowseClick()
        {
            // The open-file dialog stands in for a folder picker and does not require the file to
            // exist, so only the directory part of the chosen path is kept. For example, picking
            // docs\a.htm sets edDir to docs.
            if (dlgDir.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                edDir.Text = System.IO.Path.GetDirectoryName(dlgDir.FileName);
        }

        private void OnPatternChanged()
        {
            // Search is enabled only when there is text to search for and no search is running.
            btnSearch.Enabled = (edPattern.Text.Length > 0 && SearchThreader == null);
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public FormMain()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.dlgDir = new System.Windows.Forms.OpenFileDialog();
            this.status = new System.Windows.Forms.StatusBar();
            this.pRight = new System.Windows.Forms.Panel();
            this.btnAbort = new System.Windows.Forms.Button();
            this.btnSearch = new System.Windows.Forms.Button();
            this.tcEdits = new System.Windows.Forms.TabControl();
            this.tabOptions = new System.Windows.Forms.TabPage();
            this.cbRegularExpressions = new System.Windows.Forms.CheckBox();
            this.cbCaseSensitive = new System.Windows.Forms.CheckBox();
            this.cbRecurse = new System.Windows.Forms.CheckBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.edDir = new System.Windows.Forms.TextBox();
            this.lbDir = new System.Windows.Forms.Label();
            this.edPattern = new System.Windows.Forms.TextBox();
            this.lbPattern = new System.Windows.Forms.Label();
            this.edMask = new System.Windows.Forms.TextBox();
            this.lbMask = new System.Windows.Forms.Label();
            this.tabResult = new System.Windows.Forms.TabPage();
            this.tbResult = new System.Windows.Forms.TextBox();
            this.pRight.SuspendLayout();
            this.tcEdits.SuspendLayout();
            this.tabOptions.SuspendLayout();
            this.tabResult.SuspendLayout();
            this.SuspendLayout();
            // 
            // dlgDir
            // 
            this.dlgDir.AddExtension = false;
            this.dlgDir.CheckFileExists = false;
            this.dlgDir.InitialDirectory = ".";
            this.dlgDir.Title = "Look in";
            // 
            // status
            // 
            this.status.Location = new System.Drawing.Point(0, 283);
            this.status.Name = "status";
            this.status.Size = new System.Drawing.Size(504, 22);
            this.status.TabIndex = 0;
            // 
            // pRight
            // 
            this.pRight.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                 this.btnAbort,
                                                                                 this.btnSearch});
            this.pRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.pRight.Location = new System.Drawing.Point(416, 0);
            this.pRight.Name = "pRight";
            this.pRight.Size = new System.Drawing.Size(88, 283);
            this.pRight.TabIndex = 2;
            // 
            // btnAbort
            // 
            this.btnAbort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAbort.Enabled = false;
            this.btnAbort.Location = new System.Drawing.Point(8, 112);
            this.btnAbort.Name = "btnAbort";
            this.btnAbort.Size = new System.Drawing.Size(72, 64);
            this.btnAbort.TabIndex = 1;
            this.btnAbort.Text = "Sto&p Search";
            this.btnAbort.Click += new System.EventHandler(this.btnAbort_Click);
            // 
            // btnSearch
            // 
            this.btnSearch.Location = new System.Drawing.Point(8, 24);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(75, 72);
            this.btnSearch.TabIndex = 0;
            this.btnSearch.Tag = "r";
            this.btnSearch.Text = "Search No&w";
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // tcEdits
            // 
            this.tcEdits.AccessibleName = "Options";
            this.tcEdits.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                  this.tabOptions,
                                                                                  this.tabResult});
            this.tcEdits.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcEdits.Name = "tcEdits";
            this.tcEdits.SelectedIndex = 0;
            this.tcEdits.Size = new System.Drawing.Size(416, 283);
            this.tcEdits.TabIndex = 3;
            // 
            // tabOptions
            // 
            this.tabOptions.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                     this.cbRegularExpressions,
                                                                                     this.cbCaseSensitive,
                                                                                     this.cbRecurse,
                                                                                     this.btnBrowse,
                                                                                     this.edDir,
                                                                                     this.lbDir,
                                                                                     this.edPattern,
                                                                                     this.lbPattern,
                                                                                     this.edMask,
                                                                                     this.lbMask});
            this.tabOptions.Location = new System.Drawing.Point(4, 22);
            this.tabOptions.Name = "tabOptions";
            this.tabOptions.Size = new System.Drawing.Size(408, 257);
            this.tabOptions.TabIndex = 0;
            this.tabOptions.Text = "Options";
            // 
            // cbRegularExpressions
            // 
            this.cbRegularExpressions.Location = new System.Drawing.Point(8, 220);
            this.cbRegularExpressions.Name = "cbRegularExpressions";
            this.cbRegularExpressions.Size = new System.Drawing.Size(136, 24);
            this.cbRegularExpressions.TabIndex = 9;
            this.cbRegularExpressions.Text = "Regular &Expressions";
            // 
            // cbCaseSensitive
            // 
            this.cbCaseSensitive.Location = new System.Drawing.Point(8, 192);
            this.cbCaseSensitive.Name = "cbCaseSensitive";
            this.cbCaseSensitive.TabIndex = 8;
            this.cbCaseSensitive.Text = "&Match case";
            // 
            // cbRecurse
            // 
            this.cbRecurse.Checked = true;
            this.cbRecurse.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbRecurse.Location = new System.Drawing.Point(8, 168);
            this.cbRecurse.Name = "cbRecurse";
            this.cbRecurse.Size = new System.Drawing.Size(152, 16);
            this.cbRecurse.TabIndex = 7;
            this.cbRecurse.Text = "&Recurse subdirectories";
            // 
            // btnBrowse
            // 
            this.btnBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowse.Location = new System.Drawing.Point(376, 127);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(24, 23);
            this.btnBrowse.TabIndex = 6;
            this.btnBrowse.Text = "&.&.&.";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // edDir
            // 
            this.edDir.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.edDir.Location = new System.Drawing.Point(8, 128);
            this.edDir.Name = "edDir";
            this.edDir.Size = new System.Drawing.Size(368, 20);
            this.edDir.TabIndex = 5;
            this.edDir.Text = ".";
            // 
            // lbDir
            // 
            this.lbDir.Location = new System.Drawing.Point(8, 112);
            this.lbDir.Name = "lbDir";
            this.lbDir.Size = new System.Drawing.Size(100, 16);
            this.lbDir.TabIndex = 4;
            this.lbDir.Text = "&Look in:";
            // 
            // edPattern
            // 
            this.edPattern.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.edPattern.Location = new System.Drawing.Point(8, 80);
            this.edPattern.Name = "edPattern";
            this.edPattern.Size = new System.Drawing.Size(392, 20);
            this.edPattern.TabIndex = 3;
            this.edPattern.Text = "";
            this.edPattern.TextChanged += new System.EventHandler(this.edPattern_TextChanged);
            // 
            // lbPattern
            // 
            this.lbPattern.Location = new System.Drawing.Point(8, 64);
            this.lbPattern.Name = "lbPattern";
            this.lbPattern.Size = new System.Drawing.Size(100, 16);
            this.lbPattern.TabIndex = 2;
            this.lbPattern.Text = "&Containing text:";
            // 
            // edMask
            // 
            this.edMask.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.edMask.Location = new System.Drawing.Point(8, 32);
            this.edMask.Name = "edMask";
            this.edMask.Size = new System.Drawing.Size(392, 20);
            this.edMask.TabIndex = 1;
            this.edMask.Text = "*.htm";
            // 
            // lbMask
            // 
            this.lbMask.Location = new System.Drawing.Point(8, 16);
            this.lbMask.Name = "lbMask";
            this.lbMask.Size = new System.Drawing.Size(168, 16);
            this.lbMask.TabIndex = 0;
            this.lbMask.Text = "Search for files &named:";
            // 
            // tabResult
            // 
            this.tabResult.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                    this.tbResult});
            this.tabResult.Location = new System.Drawing.Point(4, 22);
            this.tabResult.Name = "tabResult";
            this.tabResult.Size = new System.Drawing.Size(408, 257);
            this.tabResult.TabIndex = 1;
            this.tabResult.Text = "Result";
            this.tabResult.Visible = false;
            // 
            // tbResult
            // 
            this.tbResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbResult.Multiline = true;
            this.tbResult.Name = "tbResult";
            this.tbResult.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbResult.Size = new System.Drawing.Size(408, 257);
            this.tbResult.TabIndex = 0;
            this.tbResult.Text = "";
            this.tbResult.WordWrap = false;
            // 
            // FormMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(504, 305);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.tcEdits,
                                                                          this.pRight,
                                                                          this.status});
            this.MinimumSize = new System.Drawing.Size(288, 332);
            this.Name = "FormMain";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "SA Grep";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.Closed += new System.EventHandler(this.FormMain_Closed);
            this.pRight.ResumeLayout(false);
            this.tcEdits.ResumeLayout(false);
            this.tabOptions.ResumeLayout(false);
            this.tabResult.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main() 
        {
            // The message loop runs until the main form closes, and FormMain_Closed then aborts
            // any running search.
            System.Windows.Forms.Application.Run(new FormMain());
        }

        /// <summary>
        /// Each designer-wired handler below forwards to the matching On* method and ignores sender
        /// and event arguments.
        /// </summary>
        private void btnBrowse_Click(object sender, System.EventArgs e)
        {
            OnBrowseClick();
        }

        private void FormMain_Load(object sender, System.EventArgs e)
        {
            OnFormLoad();
        }

        private void btnSearch_Click(object sender, System.EventArgs e)
        {
            OnSearchNowClick();
        }

        private void btnAbort_Click(object sender, System.EventArgs e)
        {
            OnAbortSearch();
        }

        private void edPattern_TextChanged(object sender, System.EventArgs e)
        {
            OnPatternChanged();
        }

        private void FormMain_Closed(object sender, System.EventArgs e)
        {
            OnFormClose();
        }

    } // FormMain
}
