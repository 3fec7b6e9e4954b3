using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SmarterMailLogAnalyzer
{
	/// <summary>
	/// Drives Form1 as a user does; one class, because the search worker is one shared instance.
	/// </summary>
	public class Form1Tests
	{
		//Log with [10.1.1.1] on 5 lines (2 "connected"), [10.2.2.2] on 3 (1) and [10.3.3.3] on 1 (0)
		private static readonly string[] countLog = new string[]
		{
			"00:00:01 [10.1.1.1][1] connected",
			"00:00:02 [10.2.2.2][2] connected",
			"00:00:03 [10.1.1.1][1] EHLO a",
			"00:00:04 [10.3.3.3][3] Connected",
			"00:00:05 [10.1.1.1][1] Connected",
			"00:00:06 [10.2.2.2][2] EHLO b",
			"00:00:07 [10.1.1.1][1] connected",
			"00:00:08 [10.2.2.2][2] QUIT",
			"00:00:09 [10.1.1.1][1] QUIT",
		};
		
		private static string WriteLog(params string[] lines)
		{
			//Write the lines to a new temporary file
			string path = Path.GetTempFileName();
			File.WriteAllLines(path, lines);
			return path;
		}
		
		private static string Lines(params string[] lines)
		{
			//Join lines as the program outputs them
			return String.Join("", Array.ConvertAll(lines, line => line + "\r\n"));
		}
		
		private static string Search(string log, bool related, params string[] texts)
		{
			using (Form1 form = new Form1())
			{
				//Fill in the form and click Go for each text in turn
				form.Show();
				form.Controls["logFilePathBox"].Text = log;
				((CheckBox)form.Controls["chkShowRelated"]).Checked = related;
				foreach (string text in texts)
				{
					form.Controls["searchBox"].Text = text;
					((Button)form.Controls["searchButton"]).PerformClick();
				}
				
				//Let the timer deliver the results, skipping progress text
				Control resultBox = form.Controls["resultBox"];
				for (int i = 0; i < 500 && (resultBox.Text == "" || resultBox.Text.EndsWith("%)")); i++)
				{
					Application.DoEvents();
					Thread.Sleep(10);
				}
				return resultBox.Text;
			}
		}
		
		private static string ClickCount(string log, string buttonName)
		{
			using (Form1 form = new Form1())
			{
				//Fill in the log file and click the count button
				form.Show();
				form.Controls["logFilePathBox"].Text = log;
				((Button)form.Controls[buttonName]).PerformClick();
				return form.Controls["resultBox"].Text;
			}
		}
		
		[Fact]
		public void SearchShowsMatchingLinesInFileOrderWhateverTheirCase()
		{
			string log = WriteLog(
				"00:00:01 [10.0.0.1][1] Connection from 10.0.0.1",
				"00:00:02 [10.0.0.1][1] EHLO mail.example.com",
				"00:00:03 [10.0.0.2][2] ehlo other",
				"00:00:04 [10.0.0.2][2] QUIT");
			Assert.Equal(Lines(
				"00:00:02 [10.0.0.1][1] EHLO mail.example.com",
				"00:00:03 [10.0.0.2][2] ehlo other"), Search(log, false, " Ehlo "));
			
			//A log held open by another program shows the problem, not the last results
			using (File.Open(log, FileMode.Open, FileAccess.Read, FileShare.None))
			{
				Assert.StartsWith("Problem - ", Search(log, false, "ehlo"));
			}
		}
		
		[Fact]
		public void RelatedSearchShowsWholeSessionsWithAMatch()
		{
			string log = WriteLog(
				"00:00:01 [AB][7] EHLO x",
				"00:00:02 [10.0.0.2][8] HELO y",
				"00:00:03 [AB][7] MAIL FROM a",
				"00:00:04 [10.0.0.3][9] ehlo z",
				"00:00:05 [10.0.0.2][8] QUIT",
				"00:00:06 [10.0.0.3][9] QUIT");
			Assert.Equal(Lines(
				"00:00:01 [AB][7] EHLO x",
				"00:00:03 [AB][7] MAIL FROM a",
				"00:00:04 [10.0.0.3][9] ehlo z",
				"00:00:06 [10.0.0.3][9] QUIT"), Search(log, true, "ehlo"));
			
			//A second Go while the search runs leaves its text alone
			string[] lines = new string[20000];
			for (int i = 0; i < lines.Length; i++)
			{
				lines[i] = String.Format("00:00:01 [10.0.0.1][{0}] {1}", i, i % 2 == 0 ? "aaa" : "bbb");
			}
			string result = Search(WriteLog(lines), true, "aaa", "bbb");
			Assert.Contains("aaa", result);
			Assert.DoesNotContain("bbb", result);
		}
		
		[Fact]
		public void IPCountsListEachAddressWithItsLinesHighestFirst()
		{
			Assert.Equal(Lines(
				"10.1.1.1 appeared in 5 lines",
				"10.2.2.2 appeared in 3 lines",
				"10.3.3.3 appeared in 1 lines"), ClickCount(WriteLog(countLog), "ipCountButton"));
		}
		
		[Fact]
		public void IPConnectionCountsCountOnlyLinesWithConnected()
		{
			Assert.Equal(Lines(
				"10.1.1.1 appeared in 2 lines",
				"10.2.2.2 appeared in 1 lines"), ClickCount(WriteLog(countLog), "ipConnectionCountButton"));
		}
		
		[Fact]
		public void FilePathKeepsCountsForTheSameFileAndDropsThemForAnother()
		{
			//Count a file, then add to it
			string first = WriteLog("00:00:01 [10.1.1.1][1] connected");
			LogAnalyzer analyzer = new LogAnalyzer(first);
			string counts = analyzer.GetIPCounts().ToString();
			string connectionCounts = analyzer.GetIPConnectionCounts().ToString();
			File.AppendAllText(first, "00:00:02 [10.1.1.1][1] connected\n");
			
			//The same file keeps the counts
			analyzer.FilePath = first;
			Assert.Equal(Lines("10.1.1.1 appeared in 1 lines"), counts);
			Assert.Equal(counts, analyzer.GetIPCounts().ToString());
			Assert.Equal(connectionCounts, analyzer.GetIPConnectionCounts().ToString());
			
			//Another file gives its own counts
			analyzer.FilePath = WriteLog("00:00:01 [10.2.2.2][2] connected", "00:00:02 [10.2.2.2][2] QUIT");
			Assert.Equal(Lines("10.2.2.2 appeared in 2 lines"), analyzer.GetIPCounts().ToString());
			Assert.Equal(Lines("10.2.2.2 appeared in 1 lines"), analyzer.GetIPConnectionCounts().ToString());
			
			//A missing file throws
			Assert.Throws<Exception>(() => analyzer.FilePath = first + ".missing");
		}
	}
}
