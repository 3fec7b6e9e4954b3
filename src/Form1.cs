/*
 * Windows Forms window that takes a log file path and a search string and shows output in a
 * multiline text box. Text searches run on the shared LogAnalyzerProcessThread singleton. A timer
 * polls that thread, showing status and percentage while it runs and copying its sbResults into
 * the box once it stops. The two IP count buttons work on the UI thread through one LogAnalyzer
 * kept across clicks and repointed when the path changes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace SmarterMailLogAnalyzer
{
	public class Form1 : System.Windows.Forms.Form
	{
		private LogAnalyzer _logAnalyzer = null;
		/// <summary>
		/// Set by a search click and by ticks while the thread runs; the tick clears it after
		/// copying results, so each run's results are shown once, even if the search ended before
		/// any tick saw it running.
		/// </summary>
		private bool wasRunning = false;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox searchBox;
		private System.Windows.Forms.Button searchButton;
		private System.Windows.Forms.Button ipCountButton;
		private System.Windows.Forms.TextBox logFilePathBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox resultBox;
		private System.Windows.Forms.Button logFileBrowserButton;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.Button ipConnectionCountButton;
		private System.Windows.Forms.CheckBox chkShowRelated;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Timer UpdateProcessStatus;
		private System.ComponentModel.IContainer components;
		public Form1()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		#region Windows Forms Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.label1 = new System.Windows.Forms.Label();
			this.searchBox = new System.Windows.Forms.TextBox();
			this.searchButton = new System.Windows.Forms.Button();
			this.ipCountButton = new System.Windows.Forms.Button();
			this.logFilePathBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.resultBox = new System.Windows.Forms.TextBox();
			this.logFileBrowserButton = new System.Windows.Forms.Button();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.ipConnectionCountButton = new System.Windows.Forms.Button();
			this.chkShowRelated = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.UpdateProcessStatus = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			//
			// label1
			//
			this.label1.Location = new System.Drawing.Point(16, 48);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "Search for:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			// searchBox
			//
			this.searchBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			            | System.Windows.Forms.AnchorStyles.Right)));
			this.searchBox.Location = new System.Drawing.Point(80, 48);
			this.searchBox.Name = "searchBox";
			this.searchBox.Size = new System.Drawing.Size(424, 20);
			this.searchBox.TabIndex = 3;
			this.searchBox.Text = "";
			//
			// searchButton
			//
			this.searchButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.searchButton.Location = new System.Drawing.Point(512, 48);
			this.searchButton.Name = "searchButton";
			this.searchButton.Size = new System.Drawing.Size(40, 23);
			this.searchButton.TabIndex = 4;
			this.searchButton.Text = "Go";
			this.searchButton.Click += new System.EventHandler(this.searchButton_Click);
			//
			// ipCountButton
			//
			this.ipCountButton.Location = new System.Drawing.Point(232, 80);
			this.ipCountButton.Name = "ipCountButton";
			this.ipCountButton.Size = new System.Drawing.Size(96, 23);
			this.ipCountButton.TabIndex = 5;
			this.ipCountButton.Text = "List IP Counts";
			this.ipCountButton.Click += new System.EventHandler(this.ipCountButton_Click);
			//
			// logFilePathBox
			//
			this.logFilePathBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			            | System.Windows.Forms.AnchorStyles.Right)));
			this.logFilePathBox.Location = new System.Drawing.Point(80, 16);
			this.logFilePathBox.Name = "logFilePathBox";
			this.logFilePathBox.Size = new System.Drawing.Size(440, 20);
			this.logFilePathBox.TabIndex = 1;
			this.logFilePathBox.Text = "";
			//
			// label2
			//
			this.label2.Location = new System.Drawing.Point(16, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(48, 20);
			this.label2.TabIndex = 3;
			this.label2.Text = "Log file:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			// resultBox
			//
			this.resultBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			            | System.Windows.Forms.AnchorStyles.Left) 
			            | System.Windows.Forms.AnchorStyles.Right)));
			this.resultBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.resultBox.Location = new System.Drawing.Point(8, 120);
			this.resultBox.MaxLength = 0;
			this.resultBox.Multiline = true;
			this.resultBox.Name = "resultBox";
			this.resultBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.resultBox.Size = new System.Drawing.Size(552, 328);
			this.resultBox.TabIndex = 6;
			this.resultBox.Text = "";
			this.resultBox.WordWrap = false;
			//
			// logFileBrowserButton
			//
			this.logFileBrowserButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.logFileBrowserButton.Location = new System.Drawing.Point(528, 16);
			this.logFileBrowserButton.Name = "logFileBrowserButton";
			this.logFileBrowserButton.Size = new System.Drawing.Size(24, 20);
			this.logFileBrowserButton.TabIndex = 2;
			this.logFileBrowserButton.Text = "...";
			this.logFileBrowserButton.Click += new System.EventHandler(this.logFileBrowserButton_Click);
			//
			// ipConnectionCountButton
			//
			this.ipConnectionCountButton.Location = new System.Drawing.Point(336, 80);
			this.ipConnectionCountButton.Name = "ipConnectionCountButton";
			this.ipConnectionCountButton.Size = new System.Drawing.Size(144, 23);
			this.ipConnectionCountButton.TabIndex = 7;
			this.ipConnectionCountButton.Text = "List IP Connection Counts";
			this.ipConnectionCountButton.Click += new System.EventHandler(this.ipConnectionCountButton_Click);
			//
			// chkShowRelated
			//
			this.chkShowRelated.Location = new System.Drawing.Point(80, 80);
			this.chkShowRelated.Name = "chkShowRelated";
			this.chkShowRelated.Size = new System.Drawing.Size(136, 24);
			this.chkShowRelated.TabIndex = 11;
			this.chkShowRelated.Text = "Show related sessions";
			//
			// label3
			//
			this.label3.Location = new System.Drawing.Point(16, 80);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(56, 20);
			this.label3.TabIndex = 12;
			this.label3.Text = "Options:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			// UpdateProcessStatus
			//
			this.UpdateProcessStatus.Enabled = true;
			this.UpdateProcessStatus.Tick += new System.EventHandler(this.UpdateProcessStatus_Tick);
			//
			// Form1
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(568, 454);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.chkShowRelated);
			this.Controls.Add(this.ipConnectionCountButton);
			this.Controls.Add(this.logFileBrowserButton);
			this.Controls.Add(this.resultBox);
			this.Controls.Add(this.logFilePathBox);
			this.Controls.Add(this.searchBox);
			this.Controls.Add(this.ipCountButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.searchButton);
			this.Controls.Add(this.label1);
			this.MinimumSize = new System.Drawing.Size(576, 432);
			this.Name = "Form1";
			this.Text = "SmarterMail Log Analyzer";
			this.ResumeLayout(false);
		}
		#endregion
		
		/// <summary>
		/// Windows Forms and the file dialog need a single-threaded apartment on the main thread.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			Application.Run(new Form1());
		}
		
		/// <summary>
		/// Compares paths case-insensitively, so a path that differs only in case keeps the
		/// existing analyzer and its cached counts.
		/// </summary>
		private LogAnalyzer GetLogAnalyzer()
		{
			//Clear results text
			resultBox.Text = "";
			
			//Check to see if the file is filled in and exists
			string file = logFilePathBox.Text;
			if (!File.Exists(file))
			{
				// Caught by the calling button handler and shown with its stack trace in a message
				// box.
				throw new Exception(String.Format("The log file '{0}' does not exist.", file));
			}
			
			//Initialize log analyzer
			if (_logAnalyzer == null)
			{
				//This is our first time around
				_logAnalyzer = new LogAnalyzer(file);
			}
			else
			{
				//This is not our first time around, check the name
				if (_logAnalyzer.FilePath.ToLower() != file.ToLower())
				{
					// The FilePath setter discards both cached count builders, so the next count
					// rereads the new file.
					_logAnalyzer.FilePath = file;
				}
			}
			
			//Return
			return _logAnalyzer;
		}
		
		private void logFileBrowserButton_Click(object sender, System.EventArgs e)
		{
			//Leave everything as it is if the dialog is cancelled
			if (openFileDialog1.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			
			//Set log file
			logFilePathBox.Text = openFileDialog1.FileName;
			
			//Set analyzer stuff
			if (_logAnalyzer != null)
			{
				// Keeps the cached analyzer in step with the box; its setter drops cached counts
				// for the old file.
				_logAnalyzer.FilePath = openFileDialog1.FileName;
			}
		}
		
		private void searchButton_Click(object sender, System.EventArgs e)
		{
			//Ensure we have text
			string str = searchBox.Text.ToLower().Trim();
			// The string was lower-cased above because the search lower-cases each line before
			// IndexOf, making matches case-insensitive.
			if (str.Length == 0)
			{
				MessageBox.Show("The text to search for is empty.", "Empty search value");
				return;
			}
				
			try
			{
				//Check to see if the file exists
				if (!File.Exists(logFilePathBox.Text))
				{
					throw new Exception(String.Format(
						"The log file '{0}' does not exist.", logFilePathBox.Text));
				}
				
				//Start the log analyzer process thread
				LogAnalyzerProcessThread proc = LogAnalyzerProcessThread.Current;
				
				//Leave a running search's fields alone
				if (proc.Running)
				{
					return;
				}
				
				// These fields must be set before Start, because ThreadFunc reads them on the new
				// thread.
				proc.ShowRelatedSessions = chkShowRelated.Checked;
				proc.SearchString = str;
				proc.Filename = logFilePathBox.Text;
				// Start resets Status and PercentageDone to empty and zero before launching the
				// thread.
				proc.Start();
				
				//Show the results on the next tick, even if the search ends before it
				wasRunning = true;
			}
			catch (Exception ex)
			{
				//Display errors
				MessageBox.Show(String.Format("{0}\r\n{1}", ex.Message, ex.StackTrace), "Error");
			}
		}
		
		/// <summary>
		/// Runs on the UI thread, so the window stops responding while a large file is read; a
		/// repeat click on the same file returns the cached builder.
		/// </summary>
		private void ipCountButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				//Get log analyzer
				LogAnalyzer analyzer = GetLogAnalyzer();
				
				//Get IP counts
				StringBuilder builder = analyzer.GetIPCounts();
				
				//Display results
				resultBox.Text = builder.ToString();
			}
			catch (Exception ex)
			{
				MessageBox.Show(String.Format("{0}\r\n{1}", ex.Message, ex.StackTrace), "Error");
			}
			
			
		}
		
		private void ipConnectionCountButton_Click(object sender, System.EventArgs e)
		{			
			try
			{
				//Get log analyzer
				LogAnalyzer analyzer = GetLogAnalyzer();
				
				//Get IP counts
				StringBuilder builder = analyzer.GetIPConnectionCounts();
				
				//Display results
				resultBox.Text = builder.ToString();
			}
			catch (Exception ex)
			{
				MessageBox.Show(String.Format("{0}\r\n{1}", ex.Message, ex.StackTrace), "Error");
			}
		}
		
		private void UpdateProcessStatus_Tick(object sender, System.EventArgs e)
		{
			//Get process
			LogAnalyzerProcessThread proc = LogAnalyzerProcessThread.Current;
			
			//Check to see if the process is running
			if (proc.Running)
			{
				//Show percentage and set flag
				wasRunning = true;
				// For example, Status "Searching" and 42 give "Searching (42%)".
				resultBox.Text = String.Format("{0} ({1:N0}%)", proc.Status, proc.PercentageDone);
			}
			else
			{
				//If we were running, we need to update!
				if (wasRunning)
				{
					wasRunning = false;
					
					//Show task in progress
					resultBox.Text = "Please wait... Displaying results...";
					// Refresh repaints now, so the wait message is visible before the long
					// assignment below blocks the UI thread.
					resultBox.Refresh();
					
					//Get results
					resultBox.Text = proc.sbResults.ToString();
				}
			}
		}
	}
}
