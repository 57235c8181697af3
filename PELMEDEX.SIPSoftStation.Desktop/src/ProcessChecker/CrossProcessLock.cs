using System;
using System.Threading;
using PELMEDEX.SIPSoftStation.Internal;

namespace PELMEDEX.SIPSoftStation.Desktop.ProcessChecker
{
		public class CrossProcessLock : IDisposable
	{
		#region Readonly Fields
		readonly Mutex _mutex;
		readonly bool _ownsMutex;
		#endregion Readonly Fields
		#region Constructors

		/// <summary>
		/// Creates a Mutex to weigh if were the first instance of the program running
		/// </summary>
		/// <param name="lockName"><see cref="Guid"/> mutex name</param>
		public CrossProcessLock(string lockName)
		{
		Guard.ArgumentNotNull(lockName,"lockName");
			// Requesting initial ownership means the first process to create this named mutex owns
			// it; later processes get the existing mutex and false in _ownsMutex.
			_mutex = new Mutex(true, lockName, out _ownsMutex);
			TraceTopics.Application.Status("Mutex was created. Do we own it? {}", _ownsMutex);
		}

		#endregion Constructors

		#region IDisposable Members
		/// <summary>
		/// Disposes of the lock
		/// </summary>
		public void Dispose()
		{
		    // Only the owning process may release a mutex; releasing one not owned throws, so
		    // non-first instances skip the release. Every instance closes its handle.
		    if (_mutex == null) return;
		    if (_ownsMutex)
		    {
		        TraceTopics.Application.Status("Mutex was owned, releasing now.");
		        _mutex.ReleaseMutex();
		    }
			_mutex.Close();
		}

		#endregion IDisposable Members
		#region Public Methods
		/// <summary>
		/// Returns whether or not this is the first instance of the application.
		/// </summary>
		public bool IsFirstInstance
		{
			get {return _ownsMutex;}
		}



		#endregion Public Methods


	}
}
