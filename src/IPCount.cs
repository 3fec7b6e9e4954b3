using System;

namespace SmarterMailLogAnalyzer
{
	/// <summary>
	/// One address and how often it was seen; sorting puts the highest count first.
	/// </summary>
	public class IPCount : IComparable
	{
		public string ip = "";
		public int count = 1;
		public IPCount(string ip)
		{
			//Save ip
			this.ip = ip;
		}
		
		#region IComparable Members

		/// <summary>
		/// Subtracting other minus this gives descending order, e.g. counts 3 and 7 give 4, so 7
		/// sorts first.
		/// </summary>
		public int CompareTo(object obj)
		{
			//Compare the count (backwards)
			return ((IPCount)obj).count - count;
		}

		#endregion
		
		public string GetHashKey()
		{
			//Get the same hash key as all the others
			return ip;
		}
		
		public void Increment()
		{
			count++;
		}
		
		public static string GetHashKey(string ip)
		{
			return ip;
		}
	}
}
