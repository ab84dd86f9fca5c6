/*
 * Keeps security contexts in a synchronized hashtable keyed by session ID and reached through one
 * lazily created shared instance. Creating that instance starts a background thread that wakes
 * every second, then removes and disposes contexts that GetOldEntry reports as stale, one at a
 * time. Dispose aborts and joins that thread, then disposes every stored context while holding the
 * table's lock.
 */
using System;
using System.Collections;
using System.Threading;

namespace RemotingExample.Security
{
	public enum AuthenticationStates
	{
		Authenticated=0,
		NotAuthenticated=1
	}

	public class SecurityContextContainer:IDisposable,ICollection
	{
		private const int sessionTimeOut=30;//time in minutes.
		private const int MillisecondsBetweenOldAgeChecks=1000;
		private Hashtable contextsTable;
		private static SecurityContextContainer instance;
		public int SessionTimeOut{get{return SecurityContextContainer.sessionTimeOut;}}
	
		
		public static SecurityContextContainer GetInstance()
		{
			// Locking on the type makes the null check and creation atomic, so concurrent first
			// callers get one instance and one cleanup thread.
			lock(typeof(SecurityContextContainer))
			{
				if(instance==null)
					instance=new SecurityContextContainer();
			}
			return instance;
		}

	    private Thread _cleanupThread=null;

		private SecurityContextContainer()
		{
			
			// The synchronized wrapper guards single reads and writes, but enumeration still needs
			// SyncRoot held, as both scans here do.
			contextsTable=Hashtable.Synchronized(new Hashtable());
			
			_cleanupThread=new Thread(new ThreadStart(CleanupThread));
			_cleanupThread.Start();
			
		}

		~SecurityContextContainer()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_cleanupThread!=null)
				{
					// Abort stops the sleeping cleanup loop, and Join waits for it to end so no
					// removal races the disposal below.
					_cleanupThread.Abort();
					_cleanupThread.Join();
					_cleanupThread = null;
				}
	
				//Dispose any items in contexts container.
				ISecurityContext isc;
				lock(SyncRoot)
				{
					foreach(DictionaryEntry de in this)
					{
						isc=(ISecurityContext)de.Value;
						isc.Dispose();
						isc=null;
					}
				}
				GC.Collect();
			}
		}



		private ISecurityContext GetOldEntry()
		{
			DateTime now=DateTime.Now;
			ISecurityContext isc;
			TimeSpan ts;
			lock(SyncRoot)
			{
				foreach(DictionaryEntry de in this)
				{
					isc=(ISecurityContext)de.Value;
					ts=now-isc.LastActivity;
					// TimeSpan.Minutes is the minutes component (0 to 59), not total minutes: 31
					// idle minutes gives 31 and matches; 65 gives 5.
					if(ts.Minutes>=sessionTimeOut)
						return isc;
				}
			}
			return null;
		}


		private void CleanupThread()
		{
			while(true)
			{
				Thread.Sleep(MillisecondsBetweenOldAgeChecks);
				ISecurityContext isc;
				do
				{
					// Removal happens outside the enumeration in GetOldEntry, so the table never
					// changes mid-scan. Each pass rescans until nothing qualifies.
					isc=GetOldEntry();
					if(isc!=null)
					{
						this.Remove(isc.SessionID);
						isc.Dispose();
					}
				}while(isc!=null);
			}
		}



		#region Implemntation of ICollection
		public IEnumerator GetEnumerator()
		{
			return contextsTable.GetEnumerator();
		}

		public bool IsSynchronized{get{return false;}}	
		
		public ISecurityContext	this[string key]
		{
			get
			{
				return (ISecurityContext)contextsTable[key];
				
			}
			set
			{
				contextsTable[key]=value;			
			}
		}

		public ISecurityContext	this[int index]
		{
			get
			{
				// The int is looked up as a hashtable key, not a position.
				return (ISecurityContext)contextsTable[index];
				
			}
			set
			{
				contextsTable[index]=value;			
			}
		}
		
		public int Count{get{return contextsTable.Count;}}
		
		public void CopyTo(Array array, int index)
		{
			throw new NotImplementedException("CopyTo Not implemented");
		}	
	
		public object SyncRoot{get{return contextsTable.SyncRoot;}}
		#endregion
		
		#region Implementation of ICollection extensions
		public void Remove(string name)
		{
			contextsTable.Remove(name);
		}

		public void RemoveAll()
		{
			contextsTable.Clear();
		}

		public void Add(string contextID,ISecurityContext value)
		{
			// Indexer assignment replaces an entry with the same ID rather than throwing.
			contextsTable[contextID]=value;
		}
		
		#endregion


	}
}
