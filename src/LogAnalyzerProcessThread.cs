using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Text;

namespace SmarterMailLogAnalyzer
{
	/// <summary>
	/// Single shared worker for text searches; the form reaches it only through Current.
	/// </summary>
	public class LogAnalyzerProcessThread : BackgroundProcessThread
	{
		public StringBuilder sbResults = new StringBuilder();
		public bool ShowRelatedSessions = false;
		
		//Parameters for processing
		public string Filename = "";
		public string SearchString = "";
		
		//Instantiate our log analyzer instance
		private LogAnalyzer _logAnalyzer = null;		

		//Start our singleton process
		private static LogAnalyzerProcessThread mainobject = new LogAnalyzerProcessThread();

		/// <summary>
		/// The constructor is public, so instances other than Current can still be created.
		/// </summary>
		public LogAnalyzerProcessThread()
		{
			this.Name = "LogAnalyzerProcessThread";
		}		
		
		public static LogAnalyzerProcessThread Current
		{
			get
			{
				return mainobject;
			}
		}
		
		//Thread function
		protected override ThreadStart TS
		{
			get { return new ThreadStart(ThreadFunc); }
		}

		private LogAnalyzer GetLogAnalyzer()
		{
			//Initialize log analyzer
			if (_logAnalyzer == null)
			{
				//This is our first time around
				_logAnalyzer = new LogAnalyzer(Filename);
			}
			else
			{
				//This is not our first time around, check the name
				if (_logAnalyzer.FilePath.ToLower() != Filename.ToLower())
				{
					_logAnalyzer.FilePath = Filename;
				}
			}
			
			//Return
			return _logAnalyzer;
		}
		
		/// <summary>
		/// Runs on the worker thread; any exception ends the run with a "Problem" status at 100%
		/// rather than escaping the thread.
		/// </summary>
		private void ThreadFunc()
		{
			try
			{
				//Update status
				Status = "Connecting to File";
				PercentageDone = 0;
				
				//Get log analyzer
				LogAnalyzer analyzer = GetLogAnalyzer();
				
				//Check a bool
				if(ShowRelatedSessions)
				{
					//Do searching relation results
					sbResults = new StringBuilder();
				
					//Current location (initial value saved to find "searching" text)
					long start = 1;
					// Progress spans two passes over the file, so the divisor is twice the length:
					// with 1000 bytes, pass one shows 0-50% and pass two 50-100%.
					long current = 0;
					
					//Stores search results
					string line, sessionID;
					Hashtable sessions = new Hashtable();

					using (StreamReader reader = new StreamReader(
						File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
						Encoding.ASCII))
					{
						//1: Search for lines that have matches, store the line's session id
						start = reader.BaseStream.Length * 2;
						current = reader.BaseStream.Position;
						
						// Keeps the divisor nonzero for an empty file.
						if (start == 0)
						{
							start = 1;
						}

						line = reader.ReadLine();
						while (line != null)
						{
							//Lower case it and search for index of text
							if (line.ToLower().IndexOf(SearchString) != -1)
							{
								//Strip out session ID in the form of [1234567890]
								sessionID = StripSessionID(ref line);
								
								//Add into hashtable
								if (!sessions.Contains(sessionID))
								{
									sessions.Add(sessionID, 0);
								}
							}
							
							//Get next one
							line = reader.ReadLine();
							
							//Save current location on file
							current = reader.BaseStream.Position;
							
							//Output search status
							Status = "Searching";
							// Position follows the reader's buffered reads, so the percentage
							// moves in jumps, not per line.
							PercentageDone = (int)((current) * 100/ start);
						}

						//2: Go back to the beginning of the reader and find those lines output them
						reader.BaseStream.Seek(0, SeekOrigin.Begin);
						// Seeking the base stream alone leaves the reader's buffer intact; the
						// first line read here may come from leftover buffered data rather than
						// the file start.
						line = reader.ReadLine();
						while (line != null)
						{
							//Strip out session ID in the form of [1234567890]
							sessionID = StripSessionID(ref line);
							
							//Check whether the line belongs to a matched session, or matches itself if it has none
							if (sessionID != "" ? sessions.Contains(sessionID) : line.ToLower().IndexOf(SearchString) != -1)
							{
								//Append on line
								sbResults.AppendFormat("{0}\r\n", line);
							}
							
							//Get next one
							line = reader.ReadLine();
							
							//Save current location on file
							current = reader.BaseStream.Position + reader.BaseStream.Length;
							
							//Output search status
							Status = "Analyzing";
							// Adding the length puts this pass in the upper half of the range.
							PercentageDone = (int)((current) * 100/ start);
						}
					}
				}
				else
				{
					//Search file
					sbResults = analyzer.Search(SearchString);
				}
					
				//Update status
				Status = "Success";
				PercentageDone = 100;
			}
			catch(Exception ex)
			{
				Status = "Problem - " + ex.ToString();
				PercentageDone = 100;
				
				//Show the problem in place of the results
				sbResults = new StringBuilder(Status);
			}
			
		}

		/// <summary>
		/// Copy of LogAnalyzer's private StripSessionID; both must keep the same rule for keys to
		/// match.
		/// </summary>
		private string StripSessionID(ref string line)
		{
			//Check lengths
			if (line.Length > 18 && line[8] == ' ' && line[9] == '[')
			{
				//Find the first space after position 9
				int index = line.IndexOf(" ", 9);
				if (index != -1)
				{
					//Return the session ID
					return line.Substring(9, index - 9);
				}
			}
			
			//Else return not found
			return "";
		}
	}
}
