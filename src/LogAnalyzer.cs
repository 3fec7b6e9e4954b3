using System;
using System.IO;
using System.Text;
using System.Collections;

namespace SmarterMailLogAnalyzer
{
	public class LogAnalyzer
	{
		private string filePath = "";
		/// <summary>
		/// Setting a different existing path drops both cached count results; the same path keeps
		/// them, and a missing file throws.
		/// </summary>
		public string FilePath
		{
			get
			{
				return filePath;
			}
			set
			{
				//If the file paths are the same, don't update
				if (filePath == value)
				{
					return;
				}
				
				//Validate value
				if (!File.Exists(value))
				{
					throw new Exception(String.Format("The file '{0}' does not exist", value));
				}
				
				//Change value
				filePath = value;
				
				//Reset StringBuilders (if they have been created)
				if (ipConnectionCountBuilder != null)
				{
					ipConnectionCountBuilder = null;
				}
				if (ipCountBuilder != null)
				{
					ipCountBuilder = null;
				}
			}
		}
		private StringBuilder ipConnectionCountBuilder = null;
		private StringBuilder ipCountBuilder = null;
		
		public LogAnalyzer(string filePath)
		{
			//Save file path
			this.filePath = filePath;
		}
		
		/// <summary>
		/// Returns every line containing searchStr ignoring case; searchStr must already be
		/// lowercase, because only the line is lowercased.
		/// </summary>
		public StringBuilder Search(string searchStr)
		{
			StringBuilder builder = new StringBuilder();
			// FileShare.ReadWrite lets the log be read while the mail server is still writing to
			// it.
			using (StreamReader reader = new StreamReader(
				File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
				System.Text.Encoding.ASCII))
			{
				//Read out line
				string line = reader.ReadLine();
				while (line != null)
				{	
					//Lower case it and search for index of text
					if (line.ToLower().IndexOf(searchStr) != -1)
					{
						//Append on line
						builder.AppendFormat("{0}\r\n", line);
					}
					
					//Get next one
					line = reader.ReadLine();
				}
			}
			
			//Return
			return builder;
		}
		
		/// <summary>
		/// Session ID is the text from index 9 up to the next space, only when column 8 is a space
		/// and column 9 is '['; otherwise it is empty.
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
		
		/// <summary>
		/// Counts lines per bracketed text; the result is cached until FilePath changes, and later
		/// calls return the same builder.
		/// </summary>
		public StringBuilder GetIPCounts()
		{
			//Placeholders
			string line, ip, hashKey;
			
			//Overall table
			Hashtable table = new Hashtable();
			
			//[Markers
			int start = -1;
			
			// ]
			int end = -1;
			
			//Check to see if builder is not null
			if (ipCountBuilder != null)
			{
				// A cached builder means the file is not rescanned, so lines written since the
				// first call are not counted.
				return ipCountBuilder;
			}
			
			//Parse file line by line
			IPCount count;
			using (StreamReader reader = new StreamReader(
				File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
				System.Text.Encoding.ASCII))
			{
				//Read out line
				line = reader.ReadLine();
				while (line != null)
				{
					start = line.IndexOf("[");
					end = line.IndexOf("]");
					
					//Check to see if [ exists and it is at the correct location
					if (start >= 0 && end > 0 && end > start)
					{
						ip = line.Substring(start + 1, end - start - 1);
						
						//See if we already contain the ip
						hashKey = IPCount.GetHashKey(ip);
						if (table.Contains(hashKey))
						{
							//Increment count
							((IPCount)table[hashKey]).Increment();
						}
						else
						{
							//IP does not exist in hashtable, add a new count to it
							count = new IPCount(ip);
							table.Add(count.GetHashKey(), count);
						}
					}
					
					//Get next one
					line = reader.ReadLine();
				}
			}
			
			//Keep a builder only once the whole file is read
			ipCountBuilder = new StringBuilder();
			
			//Put ArrayList
			ArrayList ips = new ArrayList();
			
			//Copy in IPCounts
			foreach (IPCount t_count in table.Values)
			{
				ips.Add(t_count);
			}
			
			//Sort array list
			ips.Sort();
			
			//Create results
			foreach (IPCount t_count in ips)
			{
				ipCountBuilder.AppendFormat("{0} appeared in {1} lines\r\n", t_count.ip, t_count.count);
			}
			
			//Return
			return ipCountBuilder;
		}
		
		/// <summary>
		/// Same as GetIPCounts, but only lines containing "connected", matched case-sensitively,
		/// are counted; cached separately.
		/// </summary>
		public StringBuilder GetIPConnectionCounts()
		{
			//Placeholders
			string line, ip, hashKey;
			
			//Overall table
			Hashtable table = new Hashtable();
			
			//[Markers
			int start = -1;
			
			// ]
			int end = -1;
			
			//Check to see if builder is not null
			if (ipConnectionCountBuilder != null)
			{
				return ipConnectionCountBuilder;
			}
			
			//Parse file line by line
			IPCount count;
			using (StreamReader reader = new StreamReader(
				File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), 
				System.Text.Encoding.ASCII))
			{
				//Read out line
				line = reader.ReadLine();
				while (line != null)
				{
					start = line.IndexOf("[");
					end = line.IndexOf("]");
					
					//Check to see if [ exists and it is at the correct location
					if (start >= 0 && end > 0 && end > start)
					{
						ip = line.Substring(start + 1, end - start - 1);
						
						//Ensure it contains the word connected
						hashKey = IPCount.GetHashKey(ip);
						// The bracket text is taken before this check, but only lines with
						// "connected" change the table.
						if (line.IndexOf("connected") != -1)
						{
							//See if we already contain the ip
							if (table.Contains(hashKey))
							{
								//Increment count
								((IPCount)table[hashKey]).Increment();
							}
							else
							{
								//IP does not exist in hashtable, add a new count to it
								count = new IPCount(ip);
								table.Add(count.GetHashKey(), count);
							}
						}
					}
					
					//Get next one
					line = reader.ReadLine();
				}
			}
			
			//Keep a builder only once the whole file is read
			ipConnectionCountBuilder = new StringBuilder();
			
			//Put ArrayList
			ArrayList ips = new ArrayList();
			
			//Copy in IPCounts
			foreach (IPCount t_count in table.Values)
			{
				ips.Add(t_count);
			}
			
			//Sort array list
			ips.Sort();
			
			//Create results
			foreach (IPCount t_count in ips)
			{
				ipConnectionCountBuilder.AppendFormat("{0} appeared in {1} lines\r\n", t_count.ip, t_count.count);
			}
			
			//Return
			return ipConnectionCountBuilder;
		}
	}
}
