using System.Threading;

namespace SmarterMailLogAnalyzer
{	
	/// <summary>
	/// Base for one background worker at a time; subclasses supply the work through TS, and Status
	/// and PercentageDone are polled from other threads.
	/// </summary>
	public class BackgroundProcessThread
	{
		public string Status = "";
		protected Thread thd = null;
		
		//Abort flag
		protected bool shouldAbort = false;
		
		//Percentage done
		protected int _percentageDone = 0;
		public virtual int PercentageDone
    	{
        	get { return _percentageDone; }        
        	// Writes go through Interlocked so a worker and a polling UI thread never see a torn
        	// update.
        	set { Interlocked.Exchange(ref _percentageDone, value); }
    	}
		
		//Name of the thread
		protected string Name = "BackgroundThread";
		
		#region Thread Control Functions
		protected BackgroundProcessThread ()
		{
		}		

		//The thread function you want to run
		protected virtual ThreadStart TS
		{
			get { return new ThreadStart(DoNothing); }
		}
		
		protected void DoNothing()
		{
		}
		
		//Start function
		public void Start ()
		{
			//Enter monitor
			lock (threadlocker)
			{			
				//If the thread is running exit
				if (this.Running)
				{
					// A second Start while the worker is alive is ignored, not queued, so its new
					// parameters are used only by the next run.
					return;
				}		
						
				//Reset Status/Percentage Done Counter
				Status = "";
				PercentageDone = 0;
				
				//Set abort flag
				shouldAbort = false;
				
				//Otherwise start a new thread
				thd = new Thread (TS);
				// Background thread, so closing the form does not wait for a long search to
				// finish.
				thd.IsBackground = true;
				thd.Name = Name;
				thd.Start();
            }        
		}
		
		//Stop function
		public void Stop ()
		{
			shouldAbort = true;
		}
		
		//Abort function
		public void Abort ()
		{
			//Set abort flag
			shouldAbort = true;
			
			//Sleep for 1 second
			Thread.Sleep (1000);
			// Throws if Start was never called, because thd is still null.
			thd.Abort();
		}
		
		//IsRunning flag
		public bool Running
		{
			get
			{
				//If the thread is null we aren't running or have shut down
				if (thd == null)
				{
					//Return false
					return false;
				}
				
				// False after the worker finishes; callers use this to tell a finished run from
				// one still going.
				return thd.IsAlive;
			}
		}
		
		//Lock object
		protected static object threadlocker = new object();
		#endregion		
	}
}
