/*
 * Holds a system mutex whose name is formatted from the given name. TryAcquire opens an existing
 * mutex and waits 100 ms, or creates one and waits on it. Acquire throws when that fails, and
 * Dispose releases and closes the mutex.
 */
using System;
using System.Threading;
using EllaVanLib.Synchronization;

public sealed class SingleInstanceGuard : IDisposable
{
	public bool TryAcquire()
	{
		string mutexName = string.Format(ResourceStrings.GetString(884591131), this.name);
		bool result = false;
		try
		{
			this.mutex = Mutex.OpenExisting(mutexName);
			if (!this.mutex.WaitOne(100))
			{
				this.mutex.Close();
				this.mutex = null;
				result = false;
			}
			else
			{
				result = true;
			}
		}
		catch (WaitHandleCannotBeOpenedException)
		{
			this.mutex = SynchronizationPrimitives.CreateMutex(mutexName);
			this.mutex.WaitOne();
			result = true;
		}
		catch (AbandonedMutexException)
		{
			// An abandoned mutex still passes ownership to this thread, so this counts as
			// acquired.
			result = true;
		}
		return result;
	}

	public void Acquire()
	{
		if (!this.TryAcquire())
		{
			string message = ResourceStrings.GetString(884591148);
			throw new Exception(message);
		}
	}

	public void Dispose()
	{
		if (this.mutex != null)
		{
			this.mutex.ReleaseMutex();
			this.mutex.Close();
		}
	}

	public SingleInstanceGuard(string name)
	{
		this.name = name;
	}

	private Mutex mutex;

	private string name;
}
